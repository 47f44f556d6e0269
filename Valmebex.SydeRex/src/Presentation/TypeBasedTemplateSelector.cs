/*
 * Chooses a DataTemplate for an item by matching the item's runtime type against a list of
 * type-and-template pairs, usually filled in from markup where each pair's content is its
 * template. When no pair with a template matches, selection falls back to the base
 * DataTemplateSelector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Valmebex.SydeRex.Presentation
{
    public class TypeBasedTemplateSelector : DataTemplateSelector
    {
        private IList<TypeSelectorPair> m_SelectorPairs = new List<TypeSelectorPair>();

        /// <summary>
        /// Can be replaced as a whole; when it is null, SelectTemplate always uses the base
        /// selection.
        /// </summary>
        public IList<TypeSelectorPair> SelectorPairs
        {
            get { return m_SelectorPairs; }
            set { m_SelectorPairs = value; }
        }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (this.SelectorPairs != null)
            {
                var pair = (this.SelectorPairs ?? new TypeSelectorPair[] { }).FirstOrDefault((p) => p.Type == item.GetType());
                // Without a pair for the item's runtime type, the first pair whose Type is a base
                // of it is kept, so list order decides among several base matches. For a Dog item
                // with pairs [Animal, Dog], the Dog pair is chosen; with pairs [Animal] the Animal
                // pair is.
                pair = pair ?? (this.SelectorPairs ?? new TypeSelectorPair[] { }).FirstOrDefault((p) => p.Type.IsAssignableFrom(item.GetType()));

                // A matching pair that has no template counts as no match.
                if (pair != null && pair.Template != null)
                {
                    return pair.Template;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }

    /// <summary>
    /// ContentProperty lets markup give the template as the element's content instead of setting
    /// Template as an attribute.
    /// </summary>
    [ContentProperty("Template")]
    public class TypeSelectorPair
    {
        public Type Type { get; set; }

        public DataTemplate Template { get; set; }
    }
}
