/*
 * Wraps an activity as a node in a checkbox tree with three states: true, false, and null for
 * mixed. The constructor builds a child node for each activity of a composite, recursively, and
 * disables nodes whose activity is not active. Setting IsChecked pushes a definite value down to
 * every child, recomputes this node from its children, and then asks the parent to recompute, so a
 * leaf change ripples up to the root. Disabled nodes ignore every check change and keep their
 * initial false state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class TriStateActivityTreeItem : ViewModelBase
    {
        private readonly Activity _activity;
        private readonly TriStateActivityTreeItem _parent;
        private readonly IList<TriStateActivityTreeItem> _children = new List<TriStateActivityTreeItem>();
        /// <summary>
        /// Starts false. Null means the children disagree.
        /// </summary>
        private bool? _isChecked = false;
        private bool _isEnabled = true;
        private bool _isExpanded = true;

        public TriStateActivityTreeItem( TriStateActivityTreeItem parent, Activity activity )
        {
            _parent = parent;
            _activity = activity;
            // Read from IsActive once, at construction.
            _isEnabled = activity.IsActive;
            var compositeActivity = _activity as CompositeActivity;
            if ( compositeActivity != null )
            {
                foreach (Activity childActivity in compositeActivity.Activities)
                {
                    Children.Add(new TriStateActivityTreeItem(this, childActivity));
                }
            }
        }

        public Activity Activity
        {
            get { return _activity; }
        }

        public TriStateActivityTreeItem Parent
        {
            get { return _parent; }
        }

        public IList<TriStateActivityTreeItem> Children
        {
            get { return _children; }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked( value, true, true ); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetValue( ref _isExpanded, value, ()=>IsExpanded ); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetValue( ref _isEnabled, value, ()=>IsEnabled); }
        }

        public ImageSource Icon
        {
            get
            {
                ImageSource source = null;
                if ( _activity is CompositeActivity )
                {
                    source = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.Activity);
                }
                else if ( _activity is GeneralActivity )
                {
                    source = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.General);
                }
                else if ( _activity is JsImportActivity )
                {
                    source = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.Import);
                }
                else if (_activity is SesamActivity)
                {
                    string appName = ((SesamActivity) _activity).ApplicationName;
                    // Enum.Parse throws when ApplicationName is not exactly the name of a
                    // SesamApplication member. Activities of any other type get a null icon.
                    source = SesamIconProvider.GetSesamApplicationIcon((SesamApplication)Enum.Parse(typeof(SesamApplication), appName));
                }
                return source;
            }
        }

        private void SetIsChecked( bool? value, bool updateChildren, bool updateParent )
        {
            // A disabled node neither changes nor raises PropertyChanged.
            if ( !_isEnabled )
            {
                return;
            }
            // A leaf takes the value as given, null included.
            if ( Children.Count == 0 )
            {
                _isChecked = value;
            }
            else
            {
                // A null value given to a composite is not pushed down. Its state is only
                // recomputed from the children.
                if ( updateChildren && value.HasValue)
                {
                    foreach ( TriStateActivityTreeItem child in Children )
                    {
                        // Children are told not to update their parent, which would otherwise
                        // re-verify this node once per child. The parent is updated once below
                        // instead.
                        child.SetIsChecked( value, true, false );
                    }
                }
                // The state is recomputed rather than copied from value. If a disabled child stays
                // false, checking this node yields null.
                _isChecked = GetSuggestedState();
            }
            if ( updateParent && Parent != null )
            {
                // The parent recomputes through VerifyCheckState, which does not push its new
                // state back down and continues upward.
                Parent.VerifyCheckState();
            }
            RaisePropertyChanged( ()=> IsChecked );
        }

        private void VerifyCheckState()
        {
            SetIsChecked( GetSuggestedState(), false, true );
        }

        private bool? GetSuggestedState()
        {
            // Example: children true and true give true, while true and false give null. The loop
            // stops at the first disagreement.
            bool? check = default(bool?);
            for (int i = 0; i < Children.Count; i++)
            {
                bool? childCheck = Children[i].IsChecked;
                if (i == 0)
                {
                    check = childCheck;
                }
                else
                {
                    if (check != childCheck)
                    {
                        check = default(bool?);
                        break;
                    }
                }
            }
            return check;
        }
    }
}
