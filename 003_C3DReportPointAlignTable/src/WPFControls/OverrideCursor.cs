/*
 * Nests cursor overrides: each instance pushes its cursor on one shared static stack and sets it,
 * and disposal pops it and restores the cursor below, or clears the override once the stack is
 * empty.
 */
using System.Collections.Generic;
using System;
using System.Windows.Input;

namespace C3DReportPointAlignTable.WPFControls
{
    public class OverrideCursor : IDisposable
    {
        static Stack<Cursor> s_Stack = new Stack<Cursor>();

        public OverrideCursor(Cursor changeToCursor)
        {
            s_Stack.Push(changeToCursor);

            if (Mouse.OverrideCursor != changeToCursor)
                Mouse.OverrideCursor = changeToCursor;
        }

        public void Dispose()
        {
            // Pop removes the top entry whichever instance is disposed, so instances must be
            // disposed in reverse order of creation.
            s_Stack.Pop();

            Cursor cursor = s_Stack.Count > 0 ? s_Stack.Peek() : null;

            if (cursor != Mouse.OverrideCursor)
                Mouse.OverrideCursor = cursor;
        }
    }
}
