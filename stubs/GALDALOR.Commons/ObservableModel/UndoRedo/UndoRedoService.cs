// Stands in for the maker's GALDALOR.Commons.ObservableModel.UndoRedo (per-job undo stack whose units are journaled as script).
using System;
using System.Collections.Generic;
using System.Linq;
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Commons.ObservableModel.UndoRedo
{
    public interface IUndoRedoService
    {
        void BeginUndoTransaction(UndoDescription description);
        void EndUndoTransaction();
        void CancelUndoTransaction();
        bool CanUndo();
        bool CanRedo();
        void Undo();
        void Redo();
    }

    public class UndoDescription
    {
        public UndoDescription(string script, string title)
        {
            Script = script;
            Title = title;
        }

        public string Script { get; private set; }
        public string Title { get; private set; }
    }

    public class UndoTransactionScope : IDisposable
    {
        private readonly IUndoRedoService _service;
        private bool _completed;
        private bool _disposed;

        public UndoTransactionScope(IUndoRedoService service, UndoDescription description)
        {
            _service = service;
            if (_service != null)
            {
                _service.BeginUndoTransaction(description);
            }
        }

        public void Complete()
        {
            _completed = true;
        }

        public void Dispose()
        {
            if (_disposed || _service == null)
            {
                return;
            }
            _disposed = true;
            if (_completed)
            {
                _service.EndUndoTransaction();
            }
            else
            {
                _service.CancelUndoTransaction();
            }
        }
    }

    public class UndoRedoService : IUndoRedoService
    {
        private class Change
        {
            public Action Undo;
            public Action Redo;
            public string Script;
        }

        private class Unit
        {
            public UndoDescription Description;
            public readonly List<Change> Changes = new List<Change>();

            public string Script
            {
                get
                {
                    if (Description != null && !string.IsNullOrWhiteSpace(Description.Script))
                    {
                        return Description.Script;
                    }
                    return string.Join(Environment.NewLine, Changes.Where(c => !string.IsNullOrEmpty(c.Script)).Select(c => c.Script));
                }
            }
        }

        private readonly IScriptLogger _scriptLogger;
        private readonly IScriptBuilder _scriptBuilder;
        private readonly Stack<Unit> _undo = new Stack<Unit>();
        private readonly Stack<Unit> _redo = new Stack<Unit>();
        private readonly Stack<int> _marks = new Stack<int>();
        private Unit _current;
        private int _suspendCount;

        public UndoRedoService(IScriptLogger scriptLogger, IScriptBuilder scriptBuilder)
        {
            _scriptLogger = scriptLogger;
            _scriptBuilder = scriptBuilder;
        }

        internal bool IsSuspended
        {
            get { return _suspendCount > 0; }
        }

        internal IDisposable Suspend()
        {
            _suspendCount++;
            return new ObservableObject.DisposeAction(() => _suspendCount--);
        }

        public void BeginUndoTransaction(UndoDescription description)
        {
            if (_current == null)
            {
                _current = new Unit { Description = description };
            }
            _marks.Push(_current.Changes.Count);
        }

        public void EndUndoTransaction()
        {
            if (_current == null)
            {
                return;
            }
            _marks.Pop();
            if (_marks.Count == 0)
            {
                var unit = _current;
                _current = null;
                Commit(unit);
            }
        }

        public void CancelUndoTransaction()
        {
            if (_current == null)
            {
                return;
            }
            var mark = _marks.Pop();
            var rolledBack = _current.Changes.Skip(mark).Reverse().ToList();
            _current.Changes.RemoveRange(mark, _current.Changes.Count - mark);
            if (_marks.Count == 0)
            {
                _current = null;
            }
            Apply(rolledBack.Select(c => c.Undo));
        }

        public bool CanUndo()
        {
            return _undo.Count > 0 && _current == null;
        }

        public bool CanRedo()
        {
            return _redo.Count > 0 && _current == null;
        }

        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }
            var unit = _undo.Pop();
            Apply(Enumerable.Reverse(unit.Changes).Select(c => c.Undo));
            _redo.Push(unit);
            Journal(unit.Script, false);
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            var unit = _redo.Pop();
            Apply(unit.Changes.Select(c => c.Redo));
            _undo.Push(unit);
            Journal(unit.Script, true);
        }

        private void Commit(Unit unit)
        {
            if (unit.Changes.Any(c => c.Undo != null))
            {
                _undo.Push(unit);
                _redo.Clear();
            }
            Journal(unit.Script, true);
        }

        private void Journal(string script, bool append)
        {
            if (_scriptLogger == null || string.IsNullOrWhiteSpace(script))
            {
                return;
            }
            if (append)
            {
                _scriptLogger.Append(script);
            }
            else
            {
                _scriptLogger.Remove(script);
            }
        }

        private void Apply(IEnumerable<Action> actions)
        {
            _suspendCount++;
            try
            {
                foreach (var action in actions.Where(a => a != null))
                {
                    action();
                }
            }
            finally
            {
                _suspendCount--;
            }
        }

        private void Record(Change change)
        {
            if (_current != null)
            {
                _current.Changes.Add(change);
                return;
            }
            var unit = new Unit { Description = new UndoDescription(null, change.Script) };
            unit.Changes.Add(change);
            Commit(unit);
        }

        /// <summary>Journals a statement with the current transaction (or alone), without anything to undo.</summary>
        internal void RecordStatement(string script)
        {
            if (!IsSuspended && !string.IsNullOrEmpty(script))
            {
                Record(new Change { Script = script });
            }
        }

        internal void RecordPropertyChange(ObservableObject owner, ObservableProperty property, object oldValue, object newValue)
        {
            if (IsSuspended)
            {
                return;
            }
            var description = property.CoerceUndo(owner, oldValue, newValue);
            string script = description != null ? description.Script : null;
            var builder = _scriptBuilder as JavaScriptBuilder;
            if (script == null && builder != null)
            {
                script = builder.BuildPropertySetterStatement(owner, property, newValue);
            }
            Record(new Change
            {
                Script = script,
                Undo = () => owner.SetValue(property, oldValue),
                Redo = () => owner.SetValue(property, newValue)
            });
        }

        /// <summary>Records an insertion into or removal from a relational list held by a property of a model object.</summary>
        internal static void RecordListChange<T>(RelationalList<T> list, int index, T item, bool inserted)
        {
            var parent = list.RelationalParent;
            if (parent == null || parent.IsTreeInitializing || parent.IsUndoSuspended)
            {
                return;
            }
            var service = parent.GetService<IUndoRedoService>() as UndoRedoService;
            if (service == null || service.IsSuspended)
            {
                return;
            }
            var builder = service._scriptBuilder as JavaScriptBuilder;
            var script = builder == null ? null : builder.BuildListChangeStatement(parent, list, index, item, inserted);
            Action insert = () => list.Insert(Math.Min(index, list.Count), item);
            Action remove = () => list.Remove(item);
            service.Record(new Change { Script = script, Undo = inserted ? remove : insert, Redo = inserted ? insert : remove });
        }
    }
}
