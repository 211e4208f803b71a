/*
 * Hosts one Control as the adorner's only visual child, sizes the adorner to that child, and then
 * moves it toward a placeholder element after each arrange. Setting Child swaps the child in the
 * visual tree. Child must be set before layout runs, because measure and arrange call into it
 * directly. After arranging, the adorner maps its own coordinates into the placeholder and folds
 * that mapping into its render transform.
 */
using System;
using System.Linq;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    public enum DropState
    {
        CanDrop = 1,
        CannotDrop = 2,
    };

    public class ControlAdorner
        : Adorner
    {
        private Control _child;
 
        public AdornedPlaceholder Placeholder { get; set; }


        public ControlAdorner( UIElement adornedElement )
            : base( adornedElement )
        {
            BindingTrace.SetTrace();
        }



    #region Children

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }


        protected override Visual GetVisualChild( int index )
        {
            // we return the child Control from here
            // to draw if non-null
            if( 0 != index )
            {
                throw new ArgumentOutOfRangeException();
            }

            return _child;
        }


        public Control Child
        {
            get
            {
                return _child;
            }

            set
            {
                // Detach the outgoing control from this adorner's visual tree first, so that a
                // swapped-out Control is not left parented here and can be placed elsewhere.
                if( null != _child )
                {
                    // remove the old child
                    RemoveVisualChild( _child );
                }

                _child = value;

                if( null != _child )
                {
                    // add the new child
                    AddVisualChild( _child );
                }
            }
        }


    #endregion Children

        protected override Size MeasureOverride( Size constraint )
        {
            _child.Measure( constraint );
            // the adorner will be the same size as its child
            return _child.DesiredSize;
        }


        protected override Size ArrangeOverride( Size finalSize )
        {
            _child.Arrange( new Rect(
                new Point( 0, 0 ),
                finalSize ) );

            // This runs after the child is arranged, so the mapping to the placeholder uses the
            // adorner's current position.
            UpdateLocation();

            // This reports the child's actual size rather than finalSize, which keeps the adorner
            // matched to its content.
            return new Size( _child.ActualWidth, _child.ActualHeight );
        }


        private void UpdateLocation()
        {
            if( null == Placeholder )
            {
                return;
            }

            // TransformToDescendant returns a GeneralTransform, which is cast to Transform here;
            // it maps points in this adorner into the placeholder's coordinate space.
            Transform newTransform =
                (Transform)TransformToDescendant( Placeholder );


            // An identity mapping means the adorner already lines up with the placeholder, so the
            // current render transform is kept.
            if( newTransform == Transform.Identity )
            {
                return;
            }

            Transform oldTransform = RenderTransform;
            if (null == oldTransform || oldTransform == Transform.Identity)
            {
                RenderTransform = newTransform;
            }
            else
            {
                // The existing and new transforms are composed into one matrix, so offsets add up
                // across arranges; for example, a translate of (10,0) followed by (5,3) gives
                // (15,3).
                TransformGroup group = new TransformGroup();
                group.Children.Add( oldTransform );
                group.Children.Add( newTransform );
                RenderTransform = new MatrixTransform(
                    group.Value );
            }
        }

    }
}
