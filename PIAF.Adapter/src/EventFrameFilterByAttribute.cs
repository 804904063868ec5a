/*
 * Holds the settings for one attribute-filtered batch node, edited in a property grid. DisplayName
 * and Description feed the grid, while the converter and collection editor let the Attributes list
 * be summarized and edited. EventFrameFilterByAttributeNode reads these values once, in its
 * constructor, to build its AF search.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using OSIsoft.AF.Search;

namespace PIAF.Adapter
{
    public class EventFrameFilterByAttribute
    {
        public EventFrameFilterByAttribute()
        {
            NodeName = "FilterByAttribute";
            NameFilter = "*";
            ReferenceElementFilter = "*";
            // Unlike the category filter, this has no "*" default. The node looks the name up
            // directly and throws ArgumentException when the lookup returns null.
            EventFrameTemplateName = "";
            Attributes = new List<Attribute>();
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

        [DisplayName("Event Frame Template Name*")]
        [Description("The AF template on which the event frame is based.")]
        public string EventFrameTemplateName { get; set; }

        [DisplayName("Attributes*")]
        [Description("List of attributes to be compared with.")]
        [TypeConverter(typeof(NodeCollectionNameConverter<Attribute>))]
        [Editor(typeof(MyCollectionEditor), typeof(UITypeEditor))]
        public List<Attribute> Attributes { get; set; }

        public override string ToString()
        {
            return NodeName;
        }

        /// <summary>
        /// One comparison against an attribute of the event frame template; the node turns each
        /// entry into one AFAttributeValueQuery.
        /// </summary>
        public class Attribute
        {
            public Attribute()
            {
                AttributePath = "Attribute";
                Operator = AFSearchOperator.Equal;
                // For the In operator the node splits this value on ';', so "A;B" compares against
                // two values.
                CompareValue = "";
            }

            [DisplayName("Attribute Path*")]
            [Description("Relative path to the attribute from the event frame that contains the value to compare with.")]
            public string AttributePath { get; set; }

            [DisplayName("Operator*")]
            [Description("The type of comparison to perform.")]
            public AFSearchOperator Operator { get; set; }

            [DisplayName("Compare Value*")]
            [Description("The value to compare with the attribute's value for filtering.")]
            public string CompareValue { get; set; }

            public override string ToString()
            {
                // With the default values this gives: Attribute Equal "".
                return $"{AttributePath} {Operator} \"{CompareValue}\"";
            }
        }
    }
}
