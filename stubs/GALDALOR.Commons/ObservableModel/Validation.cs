// Stands in for the maker's GALDALOR.Commons.ObservableModel validation and change-notification types.
using System;
using System.Collections.Generic;
using GALDALOR.Commons.ObservableModel.UndoRedo;

namespace GALDALOR.Commons.ObservableModel
{
    public delegate void ValidateValueCallback<in TOwner, in TValue>(TOwner owner, TValue value, ValidationArgs args);

    public delegate void PropertyChangedCallback<in TOwner>(TOwner owner, ObservablePropertyChangedEventArgs e);

    public delegate TValue CoerceValueCallback<in TOwner, TValue>(TOwner owner, TValue baseValue);

    public delegate UndoDescription CoerceUndoCallback<in TOwner, in TValue>(TOwner owner, TValue oldValue, TValue newValue);

    public class ObservablePropertyChangedEventArgs : EventArgs
    {
        public ObservablePropertyChangedEventArgs(ObservableProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ObservableProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class ValidationResult
    {
        public ValidationResult(bool isError, string content)
        {
            IsError = isError;
            Content = content;
        }

        public bool IsError { get; private set; }
        public string Content { get; private set; }

        public override string ToString()
        {
            return Content;
        }
    }

    public class ValidationArgs
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        public ValidationArgs(ObservableProperty property)
        {
        }

        public IEnumerable<ValidationResult> Results
        {
            get { return _results; }
        }

        public void AddError(string message)
        {
            _results.Add(new ValidationResult(true, message));
        }

        public void AddWarning(string message)
        {
            _results.Add(new ValidationResult(false, message));
        }
    }

    public interface ISupportsCustomDeserialization
    {
        void OnDeserializing();
        void OnDeserialized();
    }

    public class StringCollection : System.Collections.ObjectModel.ObservableCollection<string>
    {
    }
}
