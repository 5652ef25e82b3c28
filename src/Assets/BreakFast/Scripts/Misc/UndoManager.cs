/*
 * Generic two-stack undo/redo history. Commit stores the state from before a change, and Undo or
 * Redo trade the caller's current state for the top of one stack while pushing it onto the other.
 */
using System.Collections.Generic;

public class UndoManager<T>
{
    private Stack<T> _undoStack = new Stack<T>();
    private Stack<T> _redoStack = new Stack<T>();

    public bool CanUndo => 0 < _undoStack.Count;

    public bool CanRedo => 0 < _redoStack.Count;

    public void Commit(T previous)
    {
        // コミットした場合はリドゥ情報は初期化
        _redoStack.Clear();
        _undoStack.Push(previous);
    }

    public T Undo(T current)
    {
        // Pop throws on an empty stack, so callers check CanUndo first (or CanRedo before Redo).
        T previous = _undoStack.Pop();
        _redoStack.Push(current);
        return previous;
    }

    public T Redo(T current)
    {
        T previous = _redoStack.Pop();
        _undoStack.Push(current);
        return previous;
    }

    public Stack<T> UndoStack
    {
        get => _undoStack;
    }

    public Stack<T> RedoStack
    {
        get => _redoStack;
    }

    public void ClearUndoRedo()
    {
        _undoStack.Clear();
        _redoStack.Clear();
    }
}
