/*
 * Adapts a list box to ClassGroup2 items: it reads and appends through its ClassGroups2List data
 * source, which it exposes as ClassBase items.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using GalviDex.WTTech.WTEntities;


namespace GalviDex.WTTech
{
	public class ClassGroups2ListBox : ClassesGroupsListBox
	{
		public ClassGroups2ListBox()
			: base() {}
		public override IEnumerable<ClassBase> DataSourceAsList
		{
			get
			{
				// The upcast is lazy, so each enumeration reflects the list's current contents.
				return (DataSource as ClassGroups2List)
					.Select<ClassGroup2, ClassBase>(cb => cb);
			}
		}
		public override void AddItem( ClassBase cb )
		{
			(DataSource as ClassGroups2List).Add(cb as ClassGroup2);
		}
	}

}
