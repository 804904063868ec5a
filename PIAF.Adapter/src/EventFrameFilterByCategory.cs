/*
 * Settings for a batch node that filters event frames by name, referenced element, template and
 * category. They are edited through a property grid and read once by
 * EventFrameFilterByCategoryNode. Every filter defaults to "*", which the node treats as no
 * filter.
 */
using System.ComponentModel;

namespace PIAF.Adapter
{
    public class EventFrameFilterByCategory
    {
        public EventFrameFilterByCategory()
        {
            NodeName = "FilterByCategory";
            NameFilter = "*";
            ReferenceElementFilter = "*";
            EventFrameTemplateName = "*";
            EventFrameCategoryName = "*";
        }

        [DisplayName("Node Name*")]
        [Description("The name of the batch node to be displayed in SIMCA-online.")]
        public string NodeName { get; set; }

        [DisplayName("Name Filter")]
        [Description("Name of the PI AF event frames of interest. Wildcards (* and ?) can be used.")]
        public string NameFilter { get; set; }

        [DisplayName("Reference Element Filter")]
        [Description("PI AF elements to be used to filter event frames. Wildcards (* and ?) can be used.")]
        public string ReferenceElementFilter { get; set; }

        /// <summary>
        /// A "*" or empty value leaves the template out of the search; any other value is looked up
        /// by name among the database's element templates.
        /// </summary>
        [DisplayName("Event Frame Template Name")]
        [Description("The AF template on which the event frame is based. Use asterisk (*) for any template.")]
        public string EventFrameTemplateName { get; set; }

        [DisplayName("Event Frame Category Name")]
        [Description("The AF category assigned to event frames of interest. Use asterisk (*) for any category.")]
        public string EventFrameCategoryName { get; set; }

        public override string ToString()
        {
            return NodeName;
        }
    }
}
