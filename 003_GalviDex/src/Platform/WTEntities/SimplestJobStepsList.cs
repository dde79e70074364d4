/*
 * Holds the job steps of one job master, identified by ParentId, and loads them with a query
 * filtered on JobMasterId. Load(pId) switches the master and reloads, or only clears the list when
 * pId is 0; LoadIfParentChanged skips the reload when the id is unchanged. DBRemoveAll empties the
 * list and deletes that master's JobSteps rows, and GetJobStepByJSId finds a step by its JobStep
 * number.
 */
using System.Linq;
using GalviDex.Base;

namespace GalviDex.Platform.WTEntities
{
    public class SimplestJobStepsList : WTDataBoundList<SimplestJobStepType>
    {
        /// <summary>
        /// ParentId - scope of the jobSteps we want to get
        /// </summary>
        public int ParentId;

        public SimplestJobStepsList(WTDataProvider wtdp = null, long jobMasterId = 0) : base(wtdp)
        {
            ParentId = (int)jobMasterId;
        }

        protected override string GetQuery() =>
            $"SELECT * FROM {ItemTableName} WHERE (JobMasterId={ParentId});";

        public object Load(int pId)
        {
            ParentId = pId;
            // With a zero id the list is only cleared, so no query runs for JobMasterId=0.
            if (ParentId != 0)
            {
                Load();
            }
            else
            {
                Clear();
            }

            return this;
        }

        public object LoadIfParentChanged(int pId)
        {
            // The constructor already sets ParentId, so a list built for master 5 is not loaded by
            // LoadIfParentChanged(5); it needs Load(5) first.
            if (ParentId != pId)
            {
                Load(pId);
            }
            return this;
        }

        public override void DBRemoveAll()
        {
            // The in-memory list is cleared before every JobSteps row of ParentId is deleted.
            this.Clear();
            WTDP.ExecuteNonQuery("DELETE FROM JobSteps WHERE JobMasterId=@JobMasterId;",
                                   new string[] { "@JobMasterId" },
                                   new object[] { ParentId });
        }

        /// <summary>
        /// Returns the JobStep with required JobStepId, or null
        /// </summary>
        /// <param name="jobStepId"></param>
        /// <returns></returns>
        public SimplestJobStepType GetJobStepByJSId(int jobStepId)
        {
            // Matches on the step number (for example, 50) rather than the row ID; the first match
            // is returned, or null when there is none.
            return this.FirstOrDefault(js => js.JobStep == jobStepId);
        }
    }
}
