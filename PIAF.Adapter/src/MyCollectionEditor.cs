/*
 * Collection editor for property-grid lists. Its form shows each item's property descriptions,
 * hides the grid toolbar and leaves properties unsorted.
 */
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;

namespace PIAF.Adapter
{
    public class MyCollectionEditor : CollectionEditor
    {
        public MyCollectionEditor(System.Type type) : base(type) { }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm form = base.CreateCollectionForm();
            // Only the form's direct child controls, and their direct children, are searched for
            // property grids.
            foreach (Control pgs in form.Controls.OfType<Control>())
            {
                foreach (PropertyGrid pg in pgs.Controls.OfType<PropertyGrid>())
                {
                    pg.HelpVisible = true;
                    pg.ToolbarVisible = false;
                    pg.PropertySort = PropertySort.NoSort;
                }
            }
            return form;
        }
    }
}
