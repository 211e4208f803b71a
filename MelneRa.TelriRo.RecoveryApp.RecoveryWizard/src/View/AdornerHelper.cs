/*
 * Attaches a templated overlay to any UIElement through WPF attached properties and fills named
 * text blocks in that overlay with per-element strings. Setting Template or IsVisible runs
 * UpdateAdroner, which creates, re-templates or removes a ControlAdorner in the element's adorner
 * layer and keeps it in the InternalAdorner attached property. The seven string properties, BuSet
 * through Location, are read only when the adorner is first built, so they need to be set before
 * IsVisible and Template are both in place. If the element has no adorner layer yet, the update is
 * posted back to the dispatcher at Loaded priority. AdornedPlaceholder, placed inside the
 * template, finds its enclosing adorner, registers itself with it and sizes itself to the adorned
 * element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;


namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Static holder for the attached properties; it is never instantiated, and all state lives on
    /// the target elements.
    /// </summary>
    public class Adorners
    {
        /// <summary>
        /// The control template used for the adorner's Child control; a change calls UpdateAdroner
        /// together with the element's current IsVisible.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.RegisterAttached("Template", typeof(ControlTemplate), typeof(Adorners),
            new PropertyMetadata(TemplateChanged));

        public static ControlTemplate GetTemplate(UIElement target)
        {
            return (ControlTemplate)target.GetValue(TemplateProperty);
        }

        public static void SetTemplate(UIElement target, ControlTemplate value)
        {
            target.SetValue(TemplateProperty, value);
        }

        private static void TemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible defaults to false, so setting only a template leaves the element without
            // an adorner until IsVisible becomes true.
            UpdateAdroner((UIElement)d, GetIsVisible((UIElement)d), (ControlTemplate)e.NewValue);
        }

        //BuSet, MachineProfile, VolumeName, DriveLetter, Size, Used, Location, IsVisible:::
        public static readonly DependencyProperty BuSetProperty =
                DependencyProperty.RegisterAttached("BuSet", typeof(string), typeof(Adorners),
                new PropertyMetadata(BuSetChanged));

        /// <summary>
        /// This value goes into the text block named textblckBUSet, and into its tooltip, when the
        /// adorner is created.
        /// </summary>
        public static string GetBuSet(UIElement target)
        {
            return (string)target.GetValue(BuSetProperty);
        }

        public static void SetBuSet(UIElement target, string value)
        {
            target.SetValue(BuSetProperty, value);
        }

        private static void BuSetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only reads the new value; an adorner that already exists keeps the text it got at
            // creation.
            string strTmp = (string)e.NewValue;
        }




        /// <summary>
        /// Copied into the text block named textblckMachine when the adorner is created.
        /// </summary>
        public static readonly DependencyProperty MachineProfileProperty =
        DependencyProperty.RegisterAttached("MachineProfile", typeof(string), typeof(Adorners),
        new PropertyMetadata(MachineProfileChanged));

        public static string GetMachineProfile(UIElement target)
        {
            return (string)target.GetValue(MachineProfileProperty);
        }

        public static void SetMachineProfile(UIElement target, string value)
        {
            target.SetValue(MachineProfileProperty, value);
        }

        private static void MachineProfileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }




        /// <summary>
        /// Copied into the text block named textblckLabel when the adorner is created.
        /// </summary>
        public static readonly DependencyProperty VolumeNameProperty =
                DependencyProperty.RegisterAttached("VolumeName", typeof(string), typeof(Adorners),
                new PropertyMetadata(VolumeNameChanged));

        public static string GetVolumeName(UIElement target)
        {
            return (string)target.GetValue(VolumeNameProperty);
        }

        public static void SetVolumeName(UIElement target, string value)
        {
            target.SetValue(VolumeNameProperty, value);
        }

        private static void VolumeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }




        /// <summary>
        /// Copied into the text block named textblckDrvLtr when the adorner is created.
        /// </summary>
        public static readonly DependencyProperty DriveLetterProperty =
                DependencyProperty.RegisterAttached("DriveLetter", typeof(string), typeof(Adorners),
                new PropertyMetadata(DriveLetterChanged));

        public static string GetDriveLetter(UIElement target)
        {
            return (string)target.GetValue(DriveLetterProperty);
        }

        public static void SetDriveLetter(UIElement target, string value)
        {
            target.SetValue(DriveLetterProperty, value);
        }

        private static void DriveLetterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }




        /// <summary>
        /// Held as a string, not a number, and copied as-is into the text block named textblckSize.
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
                DependencyProperty.RegisterAttached("Size", typeof(string), typeof(Adorners),
                new PropertyMetadata(SizeChanged));

        public static string GetSize(UIElement target)
        {
            return (string)target.GetValue(SizeProperty);
        }

        public static void SetSize(UIElement target, string value)
        {
            target.SetValue(SizeProperty, value);
        }

        private static void SizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }


        /// <summary>
        /// Copied into the text block named textblckUsed when the adorner is created.
        /// </summary>
        public static readonly DependencyProperty UsedProperty =
                DependencyProperty.RegisterAttached("Used", typeof(string), typeof(Adorners),
                new PropertyMetadata(UsedChanged));

        public static string GetUsed(UIElement target)
        {
            return (string)target.GetValue(UsedProperty);
        }

        public static void SetUsed(UIElement target, string value)
        {
            target.SetValue(UsedProperty, value);
        }

        private static void UsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }




        /// <summary>
        /// Copied into the text block named textblckLocation when the adorner is created.
        /// </summary>
        public static readonly DependencyProperty LocationProperty =
                DependencyProperty.RegisterAttached("Location", typeof(string), typeof(Adorners),
                new PropertyMetadata(LocationChanged));

        public static string GetLocation(UIElement target)
        {
            return (string)target.GetValue(LocationProperty);
        }

        public static void SetLocation(UIElement target, string value)
        {
            target.SetValue(LocationProperty, value);
        }

        private static void LocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string strTmp = (string)e.NewValue;
        }



        /// <summary>
        /// An adorner is built only while this is true and a template is set; turning it false
        /// removes an existing adorner.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(Adorners),
            new PropertyMetadata(IsVisibleChanged));

        public static bool GetIsVisible(UIElement target)
        {
            return (bool)target.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(UIElement target, bool value)
        {
            target.SetValue(IsVisibleProperty, value);
        }

        private static void IsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Pairs the new visibility with the template already stored on the element.
            UpdateAdroner((UIElement)d, (bool)e.NewValue, GetTemplate((UIElement)d));
        }

        /// <summary>
        /// Returns the adorner currently stored for the element; null means no adorner from this
        /// class is in its layer.
        /// </summary>
        public static ControlAdorner GetInteranlAdorner(DependencyObject target)
        {
            return (ControlAdorner)target.GetValue(InternalAdornerProperty);
        }

        public static void SetInternalAdorner(DependencyObject target, ControlAdorner value)
        {
            target.SetValue(InternalAdornerProperty, value);
        }

        /// <summary>
        /// Registered without a change callback; it only records the ControlAdorner instance so
        /// later calls can re-template or remove that same object.
        /// </summary>
        public static readonly DependencyProperty InternalAdornerProperty =
            DependencyProperty.RegisterAttached("InternalAdorner", typeof(ControlAdorner), typeof(Adorners));

        /// <summary>
        /// Used by the deferred dispatcher call; it rereads both properties when it runs, so
        /// changes made after the post and before the run are honored.
        /// </summary>
        private static void UpdateAdroner(UIElement adorned)
        {
            UpdateAdroner(adorned, Adorners.GetIsVisible(adorned), Adorners.GetTemplate(adorned));
        }

        
        // build-adorner:::
        private static void UpdateAdroner(UIElement adorned, bool isVisible, ControlTemplate controlTemplate)
        {
            // GetAdornerLayer looks up the visual tree and gives null when the element is not yet
            // under a decorator that supplies a layer, for example before it is loaded.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adorned);
            if (adornerLayer == null)
            {
                // Nothing to show yet, so there is no need to wait for the layer.
                if (!isVisible || controlTemplate == null)
                    return;
                //adornerLayer not updated yet, so defer update to later.
                //using "AdornerUpdated" could deal with this, but absent that, this will work.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action<UIElement>(o => UpdateAdroner(o)), adorned);
                // If the deferred call still finds no layer, it posts itself again, and this
                // repeats until a layer appears or the element no longer needs an adorner.
                return;    // won't generate this particular adorner for now - see check for adornerLayer above.
            }
            // From here on, the stored adorner decides whether the adorner is built, updated or
            // torn down.
            ControlAdorner internalAdorner = GetInteranlAdorner(adorned);
            if (internalAdorner == null)
            {
                if (controlTemplate != null)
                {
                    if (isVisible)
                    {
                        // Built only when there is no adorner yet, a template is set and IsVisible
                        // is true; any other combination with no adorner does nothing.
                        internalAdorner = new ControlAdorner(adorned);
                        internalAdorner.Child = new Control();
                        internalAdorner.Child.Template = controlTemplate;
                        // Keeps keyboard focus from moving into the overlay.
                        internalAdorner.Child.Focusable = false;

                        // The template has to be applied before FindName is used, because FindName
                        // searches the instantiated tree of that templated parent and returns null
                        // before that tree exists.
                        internalAdorner.Child.ApplyTemplate();
                        internalAdorner.ApplyTemplate();
                        adornerLayer.Add(internalAdorner);
                        adornerLayer.ApplyTemplate();
                        // Storing the instance sends later calls for this element to the update or
                        // teardown branch instead of building a second adorner.
                        SetInternalAdorner(adorned, internalAdorner);

                        // now, change up the Text Blocks an our else in the template
                        var busetValue = internalAdorner.Child.Template.FindName("textblckBUSet", internalAdorner.Child) as TextBlock;
                        // A named block that is missing from the template is skipped, so a
                        // template may contain any subset of the seven names; the tooltip shows
                        // the same string as the text.
                        if (busetValue != null)
                        {
                            busetValue.Text = GetBuSet(adorned);
                            busetValue.ToolTip = busetValue.Text;
                        }

                        var machnprfilValue = internalAdorner.Child.Template.FindName("textblckMachine", internalAdorner.Child) as TextBlock;
                        if (machnprfilValue != null)
                        {
                            machnprfilValue.Text = GetMachineProfile(adorned);
                            machnprfilValue.ToolTip = machnprfilValue.Text;
                        }

                        var volnameValue = internalAdorner.Child.Template.FindName("textblckLabel", internalAdorner.Child) as TextBlock;
                        if (volnameValue != null)
                        {
                            volnameValue.Text = GetVolumeName(adorned);
                            volnameValue.ToolTip = volnameValue.Text;
                        }

                        var drvLtrValue = internalAdorner.Child.Template.FindName("textblckDrvLtr", internalAdorner.Child) as TextBlock;
                        if (drvLtrValue != null)
                        {
                            drvLtrValue.Text = GetDriveLetter(adorned);
                            drvLtrValue.ToolTip = drvLtrValue.Text;
                        }

                        var sizeVaue = internalAdorner.Child.Template.FindName("textblckSize", internalAdorner.Child) as TextBlock;
                        if (sizeVaue != null)
                        {
                            sizeVaue.Text = GetSize(adorned);
                            sizeVaue.ToolTip = sizeVaue.Text;
                        }

                        var usedValue = internalAdorner.Child.Template.FindName("textblckUsed", internalAdorner.Child) as TextBlock;
                        if (usedValue != null)
                        {
                            usedValue.Text = GetUsed(adorned);
                            usedValue.ToolTip = usedValue.Text;
                        }

                        var locatnValue = internalAdorner.Child.Template.FindName("textblckLocation", internalAdorner.Child) as TextBlock;
                        if (locatnValue != null)
                        {
                            locatnValue.Text = GetLocation(adorned);
                            locatnValue.ToolTip = locatnValue.Text;
                        }
                    }
                }
            }
            else
            {
                // An existing adorner that stays visible only gets the new template on its current
                // Child; the text blocks of the new template are not filled here.
                if (controlTemplate != null)
                {
                    if (isVisible)
                    {
                        Control contrl = internalAdorner.Child;
                        contrl.Template = controlTemplate;
                    }
                    else
                    {
                        // On hide, detaching the Child, removing the adorner from the layer and
                        // clearing the stored reference means the next show builds a fresh adorner
                        // and fills in the text again.
                        internalAdorner.Child = null;
                        adornerLayer.Remove(internalAdorner);
                        SetInternalAdorner(adorned, null);
                    }
                }
                else
                {
                    // Clearing the template tears the adorner down in the same way, whatever
                    // IsVisible is.
                    internalAdorner.Child = null;
                    adornerLayer.Remove(internalAdorner);
                    SetInternalAdorner(adorned, null);
                }
            }


        }
    }

    /// <summary>
    /// Element for use inside an adorner's template; it reports its enclosing adorner and takes the
    /// adorned element's size during measure.
    /// </summary>
    public class AdornedPlaceholder : FrameworkElement
    {
        public Adorner Adorner
        {
            get
            {
                // Walks up the visual parents until it reaches an Adorner; it returns null when
                // there is no Adorner above, for example while the placeholder is not yet in a
                // tree.
                Visual visual = this;
                while (visual != null && !(visual is Adorner))
                    visual = (Visual)VisualTreeHelper.GetParent(visual);
                return (Adorner)visual;
            }
        }

        public FrameworkElement AdornedElement
        {
            // Null when there is no enclosing adorner or when the adorned element is not a
            // FrameworkElement.
            get { return Adorner == null ? null : Adorner.AdornedElement as FrameworkElement; }
        }

        //measure what the size of adorned element is
        //and return it as desired size of the adorner
        protected override Size MeasureOverride(Size availableSize)
        {
            // Registers itself as the adorner's placeholder on each measure pass, but only when
            // the enclosing adorner is a ControlAdorner.
            ControlAdorner adorner = Adorner as ControlAdorner;
            if (adorner != null)
                adorner.Placeholder = this;

            FrameworkElement element = AdornedElement;
            // The desired size matches the adorned element's current rendered size and ignores
            // availableSize: for a 200 by 40 element the placeholder asks for 200 by 40.
            return new Size(element.ActualWidth, element.ActualHeight);
        }
    }
}
