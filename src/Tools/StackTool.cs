using System.Collections.Generic;

namespace Tools
{
    /// <summary>
    /// Removes every element equal to item, not only the first, and keeps the order of the rest.
    /// </summary>
    public static class StackTool
    {
        public static void RemoveFromStack<T>(Stack<T> stack, T item)
        {
            var tempStack = new Stack<T>();
            
            // Vider la stack principale dans une stack temporaire
            while (stack.Count > 0)
            {
                T current = stack.Pop();
                if (!EqualityComparer<T>.Default.Equals(current, item))
                {
                    tempStack.Push(current);
                }
            }

            // Remettre les éléments dans la stack principale
            while (tempStack.Count > 0)
            {
                // Popping from the temporary stack restores the original top-to-bottom order.
                stack.Push(tempStack.Pop());
            }
        }
    }
}
