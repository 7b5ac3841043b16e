/*
 * Hands items from producer threads to an enumerating consumer through two swapped buffers.
 * Return, Throw and Complete run under _locker, write to whichever buffer _useAlternateQueue marks
 * as the write side, and pulse the monitor. MoveNext flips that flag under the lock so producers
 * switch to the other buffer. It then reads the filled buffer without the lock, resets its length,
 * and waits when the write side is empty. After Complete, the last write-side buffer is drained
 * and enumeration ends; a stored exception is thrown when its buffer is handed over, before any of
 * that buffer's items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Telrira.Threading
{
    public class Yield<T> : IEnumerable<T>, IYield, IDisposable
    {
        /// <summary>
        /// Shared zero-length start for both buffers; it is never written, because the first append
        /// finds length 0 equal to Length and resize returns a new array.
        /// </summary>
        private static T[] _emptyArray = new T[0];

        /// <summary>
        /// Two buffers with their counts: at any moment one is the write side for producers and the
        /// other belongs to the consumer while it reads.
        /// </summary>
        private T[] _queue = _emptyArray, _queue2 = _emptyArray;
        private int _length, _length2;
        private object _locker = new object();
        /// <summary>
        /// One exception slot per buffer, paired like the lengths; neither is cleared once set.
        /// </summary>
        private Exception _exception, _exception2;
        private bool _isCompleted;
        private volatile bool _isDisposed;
        /// <summary>
        /// False means producers write _queue and the consumer reads _queue2; MoveNext flips it
        /// while holding _locker.
        /// </summary>
        private bool _useAlternateQueue;
        private Action _onDispose;

        /// <summary>
        /// Grows the array from 0 to 4 slots, then doubles it, for example 4, 8, 16. Every item is
        /// copied across.
        /// </summary>
        private static T[] resize(T[] original)
        {
            int originalLength = original.Length;
            T[] copied;
            if (originalLength == 0)
                copied = new T[4];
            else
            {
                copied = new T[originalLength * 2];
                Array.Copy(original, copied, originalLength);
            }
            return copied;
        }

        /// <summary>
        /// Appends to the write-side buffer and wakes a consumer blocked in MoveNext. For example,
        /// with _length 4 and capacity 4, the buffer grows to 8 and the item lands at index 4.
        /// </summary>
        public void Return(T item)
        {
            lock (_locker)
            {
                if (_useAlternateQueue)
                {
                    if (_length2 == _queue2.Length)
                        _queue2 = resize(_queue2);
                    _queue2[_length2] = item;
                    _length2++;
                }
                else
                {
                    if (_length == _queue.Length)
                        _queue = resize(_queue);
                    _queue[_length] = item;
                    _length++;
                }
                Monitor.Pulse(_locker);
            }
        }

        /// <summary>
        /// Stores the exception for the write-side buffer and counts one more slot without writing
        /// an item, so a waiting consumer sees a non-empty buffer and wakes. A later Throw on the
        /// same side replaces the earlier exception.
        /// </summary>
        public void Throw(Exception exception)
        {
            lock (_locker)
            {
                if (_useAlternateQueue)
                {
                    _exception2 = exception;
                    if (_length2 == _queue2.Length)
                        _queue2 = resize(_queue2);
                    _length2++;
                }
                else
                {
                    _exception = exception;
                    if (_length == _queue.Length)
                        _queue = resize(_queue);
                    _length++;
                }
                Monitor.Pulse(_locker);
            }
        }

        /// <summary>
        /// After this, MoveNext drains the write-side buffer one last time and then returns false.
        /// </summary>
        public void Complete()
        {
            lock (_locker)
            {
                _isCompleted = true;
                Monitor.Pulse(_locker);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new yieldEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        /// <summary>
        /// Sets the volatile flag outside _locker so producers can poll IsDisposed; it does not
        /// pulse the monitor, and it runs the OnDispose handlers.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (_onDispose != null) _onDispose();
        }

        public event Action OnDispose
        {
            // Synchronized locks the Yield instance itself, not _locker, while the handler list
            // changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onDispose += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onDispose -= value;
            }
        }

        public bool IsDisposed { get { return _isDisposed; } }


        private class yieldEnumerator : IEnumerator<T>
        {


            public T Current { get { return _current; } }


            object IEnumerator.Current { get { return _current; } }

            /// <summary>
            /// _state is the resume point kept between calls, while the local step drives the loop
            /// within one call; _i indexes the buffer being read.
            /// </summary>
            int _state;
            T _current;
            Yield<T> _yield;
            int _i;

            public yieldEnumerator(Yield<T> yield)
            {
                _yield = yield;
            }

            /// <summary>
            /// Disposes the Yield as well, so leaving a foreach loop marks the producer side
            /// disposed.
            /// </summary>
            public void Dispose()
            {
                _yield.Dispose();
            }

            public bool MoveNext()
            {
                int step = _state;
                while (true)
                {
                    switch (step)
                    {
                        // Runs only on the first call; later passes re-enter the lock in case 6.
                        case 0:
                            Monitor.Enter(_yield._locker);
                            step = 1;
                            break;
                        case 1:
                            if (_yield._isCompleted)
                            {
                                step = 7;
                                break;
                            }
                            // Flipping while holding the lock hands the filled buffer to this
                            // reader; producers write the other one from now on, so the reads
                            // below need no lock.
                            _yield._useAlternateQueue = !_yield._useAlternateQueue;
                            Monitor.Exit(_yield._locker);
                            _i = 0;
                            // A flag that is now true means _queue was just handed over, so its
                            // exception is thrown before any of its items.
                            if (_yield._useAlternateQueue)
                            {
                                if (_yield._exception != null)
                                    throw _yield._exception;
                                _state = 2;
                            }
                            else
                            {
                                if (_yield._exception2 != null)
                                    throw _yield._exception2;
                                _state = 4;
                            }
                            step = _state;
                            break;
                        case 2:
                            if (_i < _yield._length)
                            {
                                _current = _yield._queue[_i];
                                _i++;
                                return true;
                            }
                            step = 3;
                            break;
                        case 3:
                            // Resetting the length keeps the array for reuse when producers switch
                            // back to it.
                            _yield._length = 0;
                            step = 6;
                            break;
                        case 4:
                            if (_i < _yield._length2)
                            {
                                _current = _yield._queue2[_i];
                                _i++;
                                return true;
                            }
                            step = 5;
                            break;
                        case 5:
                            _yield._length2 = 0;
                            step = 6;
                            break;
                        case 6:
                            // The lock stays held into case 1 or 7. The wait is skipped when the
                            // write side already has items or the Yield is completed; for example,
                            // three Returns made during reading lead straight to a new flip.
                            Monitor.Enter(_yield._locker);
                            if ((_yield._useAlternateQueue ? _yield._length2 == 0 : _yield._length == 0) && !_yield._isCompleted)
                                Monitor.Wait(_yield._locker);
                            step = 1;
                            break;
                        case 7:
                            // There is no flip here: the buffer producers last wrote is drained,
                            // and its exception is thrown first.
                            Monitor.Exit(_yield._locker);
                            _i = 0;
                            if (_yield._useAlternateQueue)
                            {
                                if (_yield._exception2 != null)
                                    throw _yield._exception2;
                                _state = 8;
                            }
                            else
                            {
                                if (_yield._exception != null)
                                    throw _yield._exception;
                                _state = 9;
                            }
                            step = _state;
                            break;
                        case 8:
                            if (_i < _yield._length2)
                            {
                                _current = _yield._queue2[_i];
                                _i++;
                                return true;
                            }
                            // A state of -1 falls to default, so later calls return false.
                            _state = -1;
                            return false;
                        case 9:
                            if (_i < _yield._length)
                            {
                                _current = _yield._queue[_i];
                                _i++;
                                return true;
                            }
                            _state = -1;
                            return false;
                        default:
                            return false;
                    }
                }
            }

            /// <summary>
            /// Consumed batches are gone, so enumeration cannot restart.
            /// </summary>
            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
    }
}
