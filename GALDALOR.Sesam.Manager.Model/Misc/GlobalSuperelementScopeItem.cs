/*
 * Editable, serializable pair of positive integers, Number and Index, whose text form joins them
 * with a semicolon. The IEditableObject methods are empty, so edits apply directly to the
 * properties with nothing to commit or roll back.
 */
using System;
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model.Misc
{
    [Serializable]
    public class GlobalSuperelementScopeItem : IEditableObject
    {
        private int _number;
        private int _index;

        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                // Zero and negative values throw. Until a setter runs, the field keeps its default
                // of 0.
                if (value <= 0)
                {
                    throw new Exception("Number must be greater than zero.");
                }
                _number = value;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (value <= 0)
                {
                    throw new Exception("Index must be greater than zero.");
                }
                _index = value;
            }
        }

        public override string ToString()
        {
            // For example, Number 12 and Index 3 give 12;3.
            return string.Format("{0};{1}", Number, Index);
        }

        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
        }

        public void CancelEdit()
        {
        }
    }
}
