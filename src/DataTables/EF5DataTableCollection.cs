using System.Collections.ObjectModel;

namespace EF5.DataTables
{
    /// <summary>
    /// The tables of a data set, in the order they were added.
    /// </summary>
    public class EF5DataTableCollection : Collection<EF5DataTable>
    {
        /// <summary>
        /// Adds the table unless the collection already holds it.
        /// </summary>
        /// <param name="index">Where to add the table.</param>
        /// <param name="item">The table.</param>
        protected override void InsertItem(int index, EF5DataTable item)
        {
            if (!this.Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
