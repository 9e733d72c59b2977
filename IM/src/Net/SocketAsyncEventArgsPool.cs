/*
 * Keeps reusable SocketAsyncEventArgs on a stack, with Pop and Push locking the stack so accepting
 * and releasing threads can share it. Pop on an empty stack throws InvalidOperationException.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace IM.Net
{
    class SocketAsyncEventArgsPool
    {
        private Stack<SocketAsyncEventArgs> m_socketAsyncEventArgsPool;

        public SocketAsyncEventArgsPool(int nCapacity)
        {
            m_socketAsyncEventArgsPool = new Stack<SocketAsyncEventArgs>(nCapacity);
        }

        public int Count()
        {
            return m_socketAsyncEventArgsPool.Count;
        }

        public SocketAsyncEventArgs Pop()
        {
            lock(m_socketAsyncEventArgsPool)
            {
                return m_socketAsyncEventArgsPool.Pop();
            }
        }

        /// <summary>
        /// Ignores null and returns -1. Otherwise it stores the args and returns 0.
        /// </summary>
        public int Push(SocketAsyncEventArgs socketArgs)
        {
            if (null == socketArgs)
            {
                return -1;
            }

            lock(m_socketAsyncEventArgsPool)
            {
                m_socketAsyncEventArgsPool.Push(socketArgs);
            }
            return 0;
        }
    }
}
