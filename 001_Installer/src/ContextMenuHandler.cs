/*
 * Walks a CEF menu model lazily, yielding each item's label, command id and enabled flag as a
 * tuple. One object serves as both the sequence and its cursor, driven by the _state field. Model
 * must be set before the first MoveNext. A repeat GetEnumerator call, or one from another thread,
 * gets a fresh cursor over the same Model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CefSharp;

internal sealed partial class ContextMenuHandler : IContextMenuHandler {
    private sealed class MenuItemEnumerator : IEnumerable<Tuple<string, CefMenuCommand, bool>>, IEnumerator<Tuple<string, CefMenuCommand, bool>> {
        private readonly int _initialThreadId;
        /// <summary>
        /// -2 means not yet enumerated, 0 means before the first item, 1 means an item was just
        /// yielded, and -1 means running or finished.
        /// </summary>
        private int _state;
        private int _index;
        private Tuple<string, CefMenuCommand, bool> _current;
        internal IMenuModel Model;

        public MenuItemEnumerator(int state) {
            _state = state;
            _initialThreadId = Environment.CurrentManagedThreadId;
        }

        public Tuple<string, CefMenuCommand, bool> Current => _current;

        object IEnumerator.Current => _current;

        bool IEnumerator.MoveNext() {
            switch (_state) {
                case 0:
                    _state = -1;
                    _index = 0;
                    break;
                case 1:
                    _state = -1;
                    _index++;
                    break;
                default:
                    return false;
            }
            // Count is re-read on each step, so items added or removed mid-walk change where it
            // stops. On an empty model state stays -1, so later calls also return false.
            if (_index >= Model.Count) {
                return false;
            }
            var label = Model.GetLabelAt(_index);
            var commandId = Model.GetCommandIdAt(_index);
            var isEnabled = Model.IsEnabledAt(_index);
            _current = new Tuple<string, CefMenuCommand, bool>(label, commandId, isEnabled);
            _state = 1;
            return true;
        }

        void IEnumerator.Reset() {
            // To walk again, call GetEnumerator for a new pass.
            throw new NotSupportedException();
        }

        public void Dispose() {
        }

        public IEnumerator<Tuple<string, CefMenuCommand, bool>> GetEnumerator() {
            // Only the first call on the creating thread reuses this object. A second foreach gets
            // a new instance starting at index 0.
            if (_state == -2 && _initialThreadId == Environment.CurrentManagedThreadId) {
                _state = 0;
                return this;
            }
            return new MenuItemEnumerator(0) { Model = Model };
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
