/*
 * Keeps returned objects on a stack that callers draw from, with both operations locking the stack
 * so threads can share one pool. Objects enter only through FreeObject; the pool never creates
 * them itself.
 */
using System.Collections.Generic;

namespace IM.Common
{
    public class ObjectPool<T>
    {
        private Stack<T> m_objectStack;  //所有对象队列
        private int m_nSize;            //总个数

        public ObjectPool(int nSize)
        {
            m_nSize = nSize;
            // nSize is only the starting capacity; FreeObject keeps pushing past it.
            m_objectStack = new Stack<T>(nSize);
        }

        //取对象
        public T CreateObject()
        {
            // Stays default(T), null for reference types, when the stack is empty.
            T t = default(T);

            // Locked because several threads may take and return objects at once.
            lock (m_objectStack)
            {
                if (m_objectStack.Count > 0)
                {
                    t = m_objectStack.Pop();
                }
            }

            return t;
        }

        //释放对象
        public int FreeObject(T t)
        {
            if (t == null)
            {
                // Refusing null with -1 keeps a stored null from coming back out of CreateObject.
                return -1;
            }

            lock (m_objectStack)
            {
                m_objectStack.Push(t);
            }

            return (0);
        }
    }
}
