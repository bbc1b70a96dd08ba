/*
 * A fixed-capacity stack that drops its oldest element instead of refusing a push when full. It
 * passes that element to DropoutHandler, shifts the rest down one slot and puts the new element on
 * top. Pop and Peek throw InvalidOperationException when the stack is empty.
 */
using System;

namespace PLCSim.Model
{
    public class DropoutStack<T> 
    {
        private const int DEFAULT_STACK_SIZE = 10;
        private T[] contents;
        private int currentCount;
        public Action<T> DropoutHandler;

        public void Push(T pushObj)
        {
            if (currentCount < contents.Length)
            {
                contents[currentCount] = pushObj;
                currentCount++;
            }
            else
            {
                // Example with capacity 3 holding a, b, c (c on top): pushing d calls the handler
                // with a and leaves b, c, d, with Count still 3. The handler must be set before
                // the stack fills, or this call throws NullReferenceException.
                DropoutHandler(contents[0]);
                for (int i = 0; i < contents.Length-1; i++)
                {
                    contents[i] = contents[i + 1];
                }
                contents[currentCount - 1] = pushObj;
            }
        }

        public T Pop()
        {
            if(currentCount > 0)
            {
                currentCount--;
                return contents[currentCount];
            }
            else
            {
                throw new InvalidOperationException();
            }
            
        }

        public T Peek()
        {
            if (currentCount > 0)
            {
                return contents[currentCount - 1];
            }
            else
            {
                throw new InvalidOperationException();
            }

        }

        public int Count
        {
            get { return currentCount; }
        }

        public DropoutStack()
        {
            contents = new T[DEFAULT_STACK_SIZE];
        }

        public DropoutStack(int size)
        {
            contents = new T[size];
        }



    }
}
