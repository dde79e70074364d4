using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    /// <summary>
    /// Each row is identified within its job by the pair JobMasterId and JobStep.
    /// </summary>
    [DBTable("JobSteps", "ID", KeyName = "JobMasterId, JobStep")]
    public class JobStepType : SimplestJobStepType
    {
        /// <summary>
        /// Both unload constants are 70, the step that comes just before the final 80 in every job
        /// type's list.
        /// </summary>
        public const int UnloadAutoState = 70;
        public const int UnloadAllowedState = 70;
        public const int ResetState = 10;

        private bool _AutoNext;
        private string _PreCmd;
        private string _PreParam;
        private bool _PreHalt;
        private bool _PreHidden;
        private string _PostCmd;
        private string _PostParam;
        private bool _PostErr;
        private bool _PostHidden;

        /// <summary>
        /// When true the PLC will go on to the next step automatically.
        /// </summary>
        [DBFieldBool(DefaultValue = false)]
        public bool AutoNext
        {
            get => _AutoNext;
            set => SetField(ref _AutoNext, value);
        }

        /// <summary>
        /// External Command truth functions: empty -> unconditionely successful script, 
        /// '-' -> unconditionely failed (no)execution. Other values are possible, depending on script.
        /// </summary>
        [DBFieldString()]
        public string PreCmd
        {
            get => _PreCmd;
            set => SetField(ref _PreCmd, value);
        }

        [DBFieldString()]
        public string PreParam
        {
            get => _PreParam;
            set => SetField(ref _PreParam, value);
        }

        [DBFieldBool(DefaultValue = true)]
        public bool PreHalt
        {
            get => _PreHalt;
            set => SetField(ref _PreHalt, value);
        }

        [DBFieldBool(DefaultValue = false)]
        public bool PreHidden
        {
            get => _PreHidden;
            set => SetField(ref _PreHidden, value);
        }

        [DBFieldString()]
        public string PostCmd
        {
            get => _PostCmd;
            set => SetField(ref _PostCmd, value);
        }

        [DBFieldString()]
        public string PostParam
        {
            get => _PostParam;
            set => SetField(ref _PostParam, value);
        }

        [DBFieldBool(DefaultValue = true)]
        public bool PostErr
        {
            get => _PostErr;
            set => SetField(ref _PostErr, value);
        }

        [DBFieldBool(DefaultValue = false)]
        public bool PostHidden
        {
            get => _PostHidden;
            set => SetField(ref _PostHidden, value);
        }

        public JobStepType() : base()
        {
        }

        public JobStepType(int jobMasterId, int jobStep) : base(jobMasterId, jobStep)
        {
        }

        public override string ToString() =>
            $"{GetType().Name} instance: Id={ID}, JobMasterID='{JobMasterId}', JobStep='{JobStep}'";

        /// <summary>
        /// Each list is ascending and starts at 0, and GetNextStep depends on that order. Easy
        /// jumps from ResetState straight to 50, and only full contains 20. The capacity is the
        /// number of JobTypes names.
        /// </summary>
        static Dictionary<JobTypes, List<int>> InitializeJobStepLists()
        {
            Dictionary<JobTypes, List<int>> jobStepLists =
              new Dictionary<JobTypes, List<int>>(Enum.GetNames(typeof(JobTypes)).Length)
            {
                { JobTypes.easy, new List<int>(new int[] { 0, ResetState, 50, 70, 80 }) },
                { JobTypes.brutto, new List<int>(new int[] { 0, ResetState, 30, 40, 50, 60, 70, 80 }) },
                { JobTypes.netto, new List<int>(new int[] { 0, ResetState, 30, 40, 50, 60, 70, 80 }) },
                { JobTypes.full, new List<int>(new int[] { 0, ResetState, 20, 30, 40, 50, 60, 70, 80 }) }
            };

            return jobStepLists;
        }

        /// <summary>
        /// Steps lists for different job types.
        /// </summary>
        private static readonly Dictionary<JobTypes, List<int>> JobStepLists = InitializeJobStepLists();

        /// <summary>
        /// All imaginable JobSteps
        /// </summary>
        public static ReadOnlyCollection<int> AllJobStepsList { get; } =
            new ReadOnlyCollection<int>(new int[] { 0, 10, 20, 30, 40, 50, 60, 70, 80 });

        /// <summary>
        /// The JobSteps for production protocol
        /// UnloadAutomatism are separately specified
        /// </summary>
        public static ReadOnlyCollection<int> InProduction { get; } =
            new ReadOnlyCollection<int>(new int[] { 40, 50, 60 });

        /// <summary>
        /// The JobSteps which must be an input for the AutoUnload automatism
        /// </summary>
        public static ReadOnlyDictionary<int, int> AutoUnloadStepsDict { get; } =
                  new ReadOnlyDictionary<int, int>(new Dictionary<int, int> { { 0, 60 }, { 1, 70 } });
        /// <summary>
        /// Determine the next NextStep value for the proposed JobStep
        /// </summary>
        /// <returns>the next JobStep value or -1 if the proposed one is not valid for the specified JobType</returns>
        public static int GetNextStep(int forJobType, int step)
        {
            // Example for easy: step 50 gives 70, step 80 gives -1 because it is last, and step 30
            // gives -1 because easy does not contain it.
            IList jobSteps = GetList(forJobType);

            // IndexOf returns -1 for a missing step, so without the Contains test a missing step
            // would return the list's first entry.
            if ((jobSteps.IndexOf(step) != jobSteps.Count - 1) && jobSteps.Contains(step))
                return (int)jobSteps[jobSteps.IndexOf(step) + 1];

            return -1;
        }

        /// <summary>
        /// Gets the list of acceptable JobSteps for the JobType specified
        /// </summary>
        /// <param name="forJobType"></param>
        public static IList GetList(int forJobType)
        {
            // Any value that JobTypes does not define falls back to the easy list instead of
            // throwing.
            var jtype = JobTypes.easy;

            if (Enum.IsDefined(typeof(JobTypes), forJobType))
                jtype = (JobTypes)forJobType;

            // This returns the shared static list itself, so a caller that changes it changes the
            // steps seen by every later caller.
            return JobStepLists[jtype];
        }

        /// <summary>
        /// Determines whether a next step in the JobStep lifecycle is acceptable
        /// </summary>
        /// <param name="forJobType"></param>
        /// <param name="step"></param>
        /// <param name="nextStep"></param>
        /// <returns></returns>
        public static bool IsLegal(int forJobType, int step, int nextStep)
        {
            IList jobSteps = GetList(forJobType);

            // Only the direct successor is legal; skipping ahead, staying on the same step or
            // going back all give false.
            if (!jobSteps.Contains(nextStep))
            {
                return false;
            }

            if (nextStep == GetNextStep(forJobType, step))
            {
                return true;
            }

            return false;
        }

        public static bool IsLastStep(int forJobType, int step)
        {
            IList jobSteps = GetList(forJobType);
            // A missing step gives IndexOf -1, which never equals Count for these non-empty lists.
            // The final step 80 gives true.
            return (jobSteps.IndexOf(step) + 1) == jobSteps.Count;
        }
    }
}
