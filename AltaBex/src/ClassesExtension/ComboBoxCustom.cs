/*
 * Extends ComboBox with a caption that shows only while the drop-down is open. Opening and closing
 * the list both go through one helper. It builds the text from PrefixForExpandedList and Caption.
 * When that text is non-empty and the template supplies both named parts, it sets the label
 * content and shows or collapses the label and its border together.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AltaBex.ClassesExtension
{
    public class ComboBoxCustom : ComboBox
    {
        public static readonly DependencyProperty CaptionProperty;
        public static readonly DependencyProperty PrefixForExpandedListProperty;

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
        public string PrefixForExpandedList
        {
            get => (string)GetValue(PrefixForExpandedListProperty);
            set => SetValue(PrefixForExpandedListProperty, value);
        }
        
        /// <summary>
        /// Both properties are registered without metadata, so they default to null and the
        /// expanded caption stays hidden until both are set. Overriding DefaultStyleKey makes WPF
        /// look up a style keyed to this type instead of the ComboBox style, and the named template
        /// parts must come from that style.
        /// </summary>
        static ComboBoxCustom()
        {
            CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ComboBoxCustom));
            PrefixForExpandedListProperty = DependencyProperty.Register("PrefixForExpandedList", typeof(string), typeof(ComboBoxCustom));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxCustom), 
                new FrameworkPropertyMetadata(typeof(ComboBoxCustom)));
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            ChangeCaptionVisibility(Visibility.Visible);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            ChangeCaptionVisibility(Visibility.Collapsed);
        }

        private void ChangeCaptionVisibility(Visibility visibility)
        {
            string PrefCaption = GetExpandedCaption();
           
            if (!string.IsNullOrEmpty(PrefCaption))
            {
                var backgroudBorder = GetTemplateChild("PART_HidingBorder") as Border;
                var captionlabel = GetTemplateChild("PART_ExpandedCaption") as System.Windows.Controls.Label;

                if (backgroudBorder != null && captionlabel != null)
                {
                    captionlabel.Content = PrefCaption;
                    backgroudBorder.Visibility = visibility;
                    captionlabel.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Lower-cases only the first character of Caption and joins it to the prefix with a space.
        /// For example, prefix "Choose" and caption "Colour" give "Choose colour". Returns null
        /// when either value is empty.
        /// </summary>
        private string GetExpandedCaption()
        {
            if (string.IsNullOrEmpty(Caption) || string.IsNullOrEmpty(PrefixForExpandedList)) return null;

            return $"{PrefixForExpandedList} {char.ToLower(Caption[0])}{Caption.Substring(1)}";
        }
    }
}
