/*
 * Splits a sequence into fixed-size pages, snapshots or lazily caches it, and branches on whether
 * it has zero, one or several items. Pagify returns an enumerable whose enumerator hands out one
 * lazy page at a time from a single shared source enumerator, so each page must be read in full,
 * in order, before the next is asked for. Cache wraps a lazy source in a list that pulls items
 * only as far as any reader has gone, and reads the whole source when Count, the indexer or CopyTo
 * is used. The SwitchByCount overloads read at most two items up front and pass the rest on
 * through ContinueEnumerable. That wrapper reuses the already started enumerator, so it can be
 * enumerated only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

// Expected: not all Guards are validated potentially
// ReSharper disable ParameterOnlyUsedForPreconditionCheck.Local

namespace Dratavo.Utilities.Collections
{
    /// <summary>
    /// Extension methods plus the nested enumerable and enumerator types behind them; the nested
    /// types are internal and reached only through Pagify, Cache and SwitchByCount.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Re-enumerable shell for Pagify: it holds only the source and page size, and each
        /// GetEnumerator call builds a new PagerEnumerator, so each foreach starts over with its
        /// own source enumerator.
        /// </summary>
        internal class PagifierEnumerable<T> : IEnumerable<IEnumerable<T>>
        {
            private readonly IEnumerable<T> _source;
            private readonly int _pageSize;

            public PagifierEnumerable(IEnumerable<T> source, int pageSize)
            {
                _source = source;
                _pageSize = pageSize;
            }

            /// <summary>
            /// A new pager per call means two foreach loops over the same Pagify result read the
            /// source twice, once each, and do not interfere.
            /// </summary>
            public IEnumerator<IEnumerable<T>> GetEnumerator() => new PagerEnumerator<T>(_source, _pageSize);

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        
        /// <summary>
        /// Not an iterator method, so the null and range checks throw at the call itself rather
        /// than at the first MoveNext.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Pagify<T>(this IEnumerable<T> source, int pageSize)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // A page size of zero would make every page empty while the source never advances, so
            // only sizes of 1 and up are accepted.
            if (pageSize <= 0) throw new ArgumentOutOfRangeException(nameof(pageSize), "pageSize must be positive");

            return new PagifierEnumerable<T>(source, pageSize);
        }

        /// <summary>
        /// Lists are returned as they are, with no copy; any other sequence is read once into a new
        /// array, so later changes to a lazy source are not seen.
        /// </summary>
        public static IReadOnlyList<T> AsArray<T>(this IEnumerable<T> source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (source is IReadOnlyList<T> list) return list;

            return source.ToArray();
        }

        /// <summary>
        /// Outer enumerator of pages. It owns one source enumerator, and _state records how far the
        /// current page has been read. Example with items 1 to 5 and page size 2: MoveNext sits on
        /// 1, page one yields 1 and 2 and leaves the source on 3, page two yields 3 and 4 and
        /// leaves it on 5, page three yields 5 and then finds the source exhausted, and the next
        /// MoveNext returns false.
        /// </summary>
        internal class PagerEnumerator<T> : IEnumerator<IEnumerable<T>>
        {
            private readonly IEnumerable<T> _sourceEnumerable;
            private readonly int _pageSize;
            /// <summary>
            /// Always positioned on the first item of the page not yet read, because each page
            /// reads one item past its last yielded item.
            /// </summary>
            private IEnumerator<T> _sourceEnumerator;

            public PagerEnumerator(IEnumerable<T> sourceEnumerable, int pageSize)
            {
                _sourceEnumerable = sourceEnumerable;
                _pageSize = pageSize;
                // Taken in the constructor, so the source's GetEnumerator runs as soon as a
                // foreach starts, before any MoveNext.
                _sourceEnumerator = _sourceEnumerable.GetEnumerator();
            }

            /// <summary>
            /// The getter is an iterator block: reading Current only creates a page enumerable, and
            /// none of the body runs, including the state checks and throws, until that page is
            /// enumerated.
            /// </summary>
            IEnumerable<T> IEnumerator<IEnumerable<T>>.Current
            {
                [SuppressMessage("ReSharper", "IteratorMethodResultIsIgnored")]
                // Resharper is not aware that enumerators like that must not be iterated in any different way other than `foreach` or `Cache` or `SwitchByCount` etc.
                get
                {
                    // Checked when the page is enumerated, not when Current is read, so a page
                    // taken before MoveNext fails only once someone iterates it.
                    switch (_state)
                    {
                        case PagerEnumeratorState.Initial:
                            // No page generator should ever be returned before MoveNext was called at least once
                            throw new InvalidOperationException("Iterator not started yet");
                        case PagerEnumeratorState.PageGeneratorReady:
                            // Marked at once, so a second enumeration of the same page object, or
                            // of another Current taken for this page, lands in the throwing case
                            // below.
                            _state = PagerEnumeratorState.PageGeneratorRequested;

                            // Each step yields the item the source is on and then advances it.
                            // After pageSize items the source already points at the next page's
                            // first item, and MoveNext relies on that when it returns true without
                            // advancing.
                            for (var indexInsidePage = 0; indexInsidePage < _pageSize; indexInsidePage++)
                            {
                                // Simple flat page content passthrough from underlying iterator
                                yield return _sourceEnumerator.Current;

                                // NOTE If you see ERROR InvalidOperationException at this point, this is likelly because _sourceEnumerator collection was modified during enumeration
                                // This is normal, as with any enumerator, modifying a materialized / hard collection like List while enumerating it is illegal.
                                // Any immutable collections are safe
                                if (!_sourceEnumerator.MoveNext())
                                {
                                    // NOTE, we also need to set inner state here since the source is exhausted
                                    _state = PagerEnumeratorState.SourceFinished;
                                    // The source ran out inside this page, so no empty trailing
                                    // page is produced: with 4 items and size 2, page two yields 3
                                    // and 4, sets SourceFinished, and the next outer MoveNext
                                    // returns false.
                                    yield break;
                                }
                            }

                            
                            // Only a fully read page reaches this line; if the reader stops early
                            // the state stays PageGeneratorRequested and the next outer MoveNext
                            // throws.
                            _state = PagerEnumeratorState.PageGeneratorFinished;
                            break;
                        // The page was started but never finished, for example a loop that broke
                        // out after its first item.
                        case PagerEnumeratorState.PageGeneratorRequested:
                            throw new InvalidOperationException("Current page generator was already requested.");
                        case PagerEnumeratorState.PageGeneratorFinished:
                        case PagerEnumeratorState.SourceFinished:
                            throw new InvalidOperationException("Current page generator was already consumed and iterated.");
                        case PagerEnumeratorState.Disposed:
                        default:
                            throw new ObjectDisposedException("Iterator disposed");
                    }
                }
            }

            /// <summary>
            /// The non-generic Current goes through the same lazy page getter, so the same
            /// once-only and read-fully rules apply.
            /// </summary>
            object IEnumerator.Current => ((IEnumerator<IEnumerable<T>>) this).Current;


            /// <summary>
            /// The byte backing keeps the field small; Disposed uses 0xFF, clear of the values in
            /// between, and any unknown value is treated like Disposed in the switches.
            /// </summary>
            private enum PagerEnumeratorState: byte
            {
                Initial,
                PageGeneratorReady,
                PageGeneratorRequested,
                PageGeneratorFinished,
                SourceFinished,
                Disposed = 0xFF
            }

            /// <summary>
            /// Starts at Initial as the default enum value, since no initializer is set.
            /// </summary>
            private PagerEnumeratorState _state;

            /// <summary>
            /// Moves between pages without reading items itself, except on the first call, where it
            /// positions the source on item one.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                switch (_state)
                {
                    case PagerEnumeratorState.Initial:
                        // First time
                        _state = PagerEnumeratorState.PageGeneratorReady;
                        // For an empty source this returns false while the state is already
                        // PageGeneratorReady, so calling MoveNext again throws instead of
                        // returning false.
                        return _sourceEnumerator.MoveNext();
                    // Refusing to go on until the page is read to its end keeps the single shared
                    // source enumerator in step with the page boundaries.
                    case PagerEnumeratorState.PageGeneratorReady:
                    case PagerEnumeratorState.PageGeneratorRequested:
                        throw new InvalidOperationException("Current page was not consumed to the end. Iterate current page completely before requesting next page.");
                    case PagerEnumeratorState.PageGeneratorFinished:
                        // Returns true without touching the source, because the finished page
                        // already advanced it onto the next item and got true.
                        _state = PagerEnumeratorState.PageGeneratorReady;
                        return true;
                    case PagerEnumeratorState.SourceFinished:
                        return false;
                    case PagerEnumeratorState.Disposed:
                    default:
                        throw new ObjectDisposedException("Iterator disposed");
                }
            }

            /// <summary>
            /// Drops the old source enumerator and takes a fresh one, so after Reset the pages
            /// start again from the first item of the source.
            /// </summary>
            void IEnumerator.Reset()
            {
                _state = PagerEnumeratorState.Initial;
                _sourceEnumerator?.Dispose();
                _sourceEnumerator = _sourceEnumerable.GetEnumerator();
            }

            /// <summary>
            /// Later MoveNext calls and page enumerations throw ObjectDisposedException; the source
            /// enumerator is disposed here, not by the pages.
            /// </summary>
            void IDisposable.Dispose()
            {
                _state = PagerEnumeratorState.Disposed;
                _sourceEnumerator?.Dispose();
            }
        }
        
        /// <summary>
        /// One-shot enumerable over an enumerator the caller has already moved forward, optionally
        /// putting one item it read earlier back in front; SwitchByCount passes these to its
        /// callbacks.
        /// </summary>
        internal class ContinueEnumerable<T>: IEnumerable<T>
        {
            private readonly IEnumerable<T> _innerEnumerable;
            /// <summary>
            /// Set to null by the first GetEnumerator, and that null is the marker that the single
            /// pass has been used.
            /// </summary>
            private IEnumerator<T> _innerEnumerator;

            private readonly T _first;
            /// <summary>
            /// Tells apart a supplied first item from default(T), since a real first item may equal
            /// default.
            /// </summary>
            private bool _isFirstSupplied;

            /// <summary>
            /// No first item: the inner enumerator must already be on the first item to yield,
            /// because the wrapper reads its Current before calling MoveNext.
            /// </summary>
            public ContinueEnumerable(IEnumerable<T> innerEnumerable, IEnumerator<T> innerEnumerator)
            {
                _innerEnumerable = innerEnumerable;
                _innerEnumerator = innerEnumerator;
                _first = default;
                _isFirstSupplied = false;
            }
            /// <summary>
            /// With a first item: the inner enumerator must already be on the second item, which is
            /// yielded right after first without another MoveNext.
            /// </summary>
            public ContinueEnumerable(IEnumerable<T> innerEnumerable, IEnumerator<T> innerEnumerator, T first)
            {
                _innerEnumerable = innerEnumerable;
                _innerEnumerator = innerEnumerator;
                _first = first;
                _isFirstSupplied = true;
            }

            /// <summary>
            /// Hands the inner enumerator to a single ContinueEnumerator; this works only once
            /// because the inner enumerator cannot be rewound.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                if (_innerEnumerator != null)
                {
                    // Consume enumerator (if any multiple call to GetEnumerator will throw)

                    var inner = _innerEnumerator;
                    // Cleared before returning, so a second call, even while the first enumerator
                    // is still in use, falls through to the throw.
                    _innerEnumerator = null;

                    return new ContinueEnumerator(inner, _isFirstSupplied, _first);
                    
                }

                throw new InvalidOperationException("You already iterated this Enumerable. It is illegal to iterate it twice for performance reasons. Make sure you are using .Switch() .Cache() or .AsArray() in order to avoid multiple enumerations.");
            }

            /// <summary>
            /// Replays the already read position: its first MoveNext calls do not advance the inner
            /// enumerator, and later ones do.
            /// </summary>
            internal class ContinueEnumerator : IEnumerator<T>
            {
                private readonly IEnumerator<T> _inner;
                private readonly T _first;

                /// <summary>
                /// Each Initial state fixes whether the next MoveNext shows the held first item or
                /// the inner enumerator's current item.
                /// </summary>
                private enum ContinueEnumeratorState: byte
                {
                    InitialFirstSupplied,
                    InitialFirstNotSupplied,
                    
                    IteratedToFirst,
                    IteratedAtInner,

                    Disposed = 0xFF,
                }

                private ContinueEnumeratorState _state;

                /// <summary>
                /// The starting state comes from isFirstSupplied, so whether first holds a real
                /// item is decided once, here.
                /// </summary>
                public ContinueEnumerator(IEnumerator<T> inner, bool isFirstSupplied, T first)
                {
                    _inner = inner;
                    _first = first;
                    _state = isFirstSupplied
                        ? ContinueEnumeratorState.InitialFirstSupplied
                        : ContinueEnumeratorState.InitialFirstNotSupplied;
                }


                /// <summary>
                /// Between MoveNext calls it reads either the stored first item or the live inner
                /// Current; inner.Current after the inner enumerator has ended is whatever that
                /// enumerator reports.
                /// </summary>
                public T Current
                {
                    get
                    {
                        switch (_state)
                        {
                            case ContinueEnumeratorState.InitialFirstSupplied:
                                throw new InvalidOperationException("MoveNext is not executed");
                            case ContinueEnumeratorState.InitialFirstNotSupplied:
                                throw new InvalidOperationException("MoveNext is not executed");
                            case ContinueEnumeratorState.IteratedToFirst:
                                return _first;
                            case ContinueEnumeratorState.IteratedAtInner:
                                return _inner.Current;
                            case ContinueEnumeratorState.Disposed:
                                throw new ObjectDisposedException("");
                            default:
                                throw new InvalidOperationException();
                        }
                    }
                }

                object IEnumerator.Current => Current;
                /// <summary>
                /// Only this wrapper is marked unusable; the inner enumerator stays open, and in
                /// SwitchByCount's Action overloads the caller disposes it after the callback
                /// returns.
                /// </summary>
                public void Dispose()
                {
                    _state = ContinueEnumeratorState.Disposed;
                    // NOTE ignored disposing inner, since inner can be shared when it is opetion (NeverStarted cache) and also not anticipated, could be user bug
                }

                /// <summary>
                /// Example with source A, B, C and first A supplied: the inner enumerator is on B;
                /// MoveNext one shows A, MoveNext two shows B without moving, MoveNext three calls
                /// inner MoveNext and shows C, MoveNext four returns the inner result false.
                /// </summary>
                public bool MoveNext()
                {
                    switch (_state)
                    {
                        case ContinueEnumeratorState.InitialFirstSupplied:
                            // The held first item comes before anything from the inner enumerator.
                            _state = ContinueEnumeratorState.IteratedToFirst;
                            return true;
                        case ContinueEnumeratorState.InitialFirstNotSupplied:
                            // Returns true without moving, because the caller has already put the
                            // inner enumerator on a valid item.
                            _state = ContinueEnumeratorState.IteratedAtInner;
                            return true;
                        case ContinueEnumeratorState.IteratedToFirst:
                            // The inner enumerator already sits on the item after first, so this
                            // step only switches which value Current reads.
                            _state = ContinueEnumeratorState.IteratedAtInner;
                            return true;
                        case ContinueEnumeratorState.IteratedAtInner:
                            // From here on, every step and the end of the sequence come straight
                            // from the inner enumerator.
                            return _inner.MoveNext();
                        case ContinueEnumeratorState.Disposed:
                        default:
                            throw new ObjectDisposedException("This enumerator already disposed");
                    }
                }

                /// <summary>
                /// Items already read by the caller cannot be brought back, so Reset is refused
                /// rather than replaying only part of the sequence.
                /// </summary>
                public void Reset()
                {
                    throw new NotSupportedException("Impossible to reset ContinueEnumerator, start from GetEnumerator() instead, or use .Switch() .Cache() or .AsArray()");
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Caching list over a lazy source, shared by all its enumerators: positions below
        /// _iteratedSoFar are served from _cached, and the next one is pulled from a single
        /// underlying enumerator. Count and the indexer read the whole source first, and after that
        /// every reader is served from the list.
        /// </summary>
        internal class CacheEnumerable<T>: IEnumerable<T>, IReadOnlyList<T>
        {
            private enum CacheEnumerableState : byte
            {
                NeverStarted,
                IterationInProgress,
                IterationStopped,
            }

            /// <summary>
            /// Reads all remaining source items before counting, so the first Count on an endless
            /// source does not return.
            /// </summary>
            int IReadOnlyCollection<T>.Count
            {
                get
                {
                    EnsureIterated();
                    return _cached.Count;
                }
            }

            /// <summary>
            /// Drains whatever is left of the source into _cached. It is safe while
            /// CacheEnumerators are part way through, because they then find their positions below
            /// _iteratedSoFar and read from the list.
            /// </summary>
            private protected void EnsureIterated()
            {
                if (_state == CacheEnumerableState.NeverStarted)
                {
                    _state = CacheEnumerableState.IterationInProgress;
                    _underlyingEnumerator = _underlying.GetEnumerator();
                }

                if (_state == CacheEnumerableState.IterationInProgress)
                {
                    // Continues from wherever earlier lazy reads stopped, so no item is cached
                    // twice.
                    while (_underlyingEnumerator.MoveNext())
                    {
                        _cached.Add(_underlyingEnumerator.Current);
                        _iteratedSoFar++;
                    }

                    // Once the source reports its end, it is never asked again; the enumerator is
                    // disposed and dropped, and the list is final from here on.
                    _state = CacheEnumerableState.IterationStopped;
                    
                    _underlyingEnumerator.Dispose();
                    _underlyingEnumerator = null;
                }
                
            }

            /// <summary>
            /// Serves one position for a CacheEnumerator: a cached item if below _iteratedSoFar,
            /// the next source item if exactly equal, which grows the cache by one. It returns
            /// false at the end of the source, and a position past the next unread one throws.
            /// </summary>
            private bool EnsureWasEverPromotedToAndGet(int position, out T cached)
            {
                if (_state == CacheEnumerableState.NeverStarted)
                {
                    _state = CacheEnumerableState.IterationInProgress;
                    _underlyingEnumerator = _underlying.GetEnumerator();
                }

                if (_state == CacheEnumerableState.IterationInProgress)
                {
                    // The reader is at the edge of what has been read, so this is the only case
                    // that reads from the source.
                    if (position == _iteratedSoFar)
                    {
                        // It is required to iterate ahead of all cached

                        // Emitting this way, because even though normally underlying shoulld be "empty" if it's end was already reached, underlying could yield MoveNext() true and new value.
                        if (_underlyingEnumerator.MoveNext())
                        {
                            // Stored before returning, so any other enumerator that reaches this
                            // position later gets the same value without touching the source.
                            var current = _underlyingEnumerator.Current;
                            _cached.Add(current);
                            cached = current;
                            _iteratedSoFar++;
                            return true;
                        }

                        // At the moment of Dispose, no "new items / old items change" is possible, hence disposing of _underlyingEnumerator is OK since we finished enumerating
                        _state = CacheEnumerableState.IterationStopped;
                        // The first enumerator to find the end closes the source for all of them;
                        // the others then go through the IterationStopped branch.
                        _underlyingEnumerator.Dispose();
                        _underlyingEnumerator = null;

                        cached = default;
                        return false;
                    }
                    else if (position < _iteratedSoFar)
                    {
                        // Use already iterated item
                        cached = _cached[position];
                        // Another reader pulled this position earlier, so the stored copy is
                        // returned and the source stays where it is.
                        return true;
                    }
                    else
                    {
                        // CacheEnumerator advances one position at a time starting from 0, so it
                        // never asks for a position past the next unread one.
                        throw new NotSupportedException();
                    }
                }

                // After the end is known, positions at or past the cached count report the end of
                // the sequence.
                if (_state == CacheEnumerableState.IterationStopped)
                {
                    if (position < _iteratedSoFar)
                    {
                        cached = _cached[position];
                        return true;
                    }

                    cached = default;
                    return false;
                }

                // Only reached for a state value outside the three named ones.
                cached = default;
                return false;
            }

            /// <summary>
            /// private protected so CacheEnumerableAsCollection can drain into and read this list;
            /// it only grows, and items keep source order.
            /// </summary>
            private protected readonly List<T> _cached = new List<T>();

            private IEnumerable<T> _underlying;
            /// <summary>
            /// When false, only one enumerator may ever be handed out by GetEnumerator, whether it
            /// streams or reads the finished list.
            /// </summary>
            private readonly bool _allowSecondPass;
            private bool _isEnumeratorRequested;

            /// <summary>
            /// Non-null only while the state is IterationInProgress; it is created on first use and
            /// disposed when the end is found.
            /// </summary>
            private IEnumerator<T> _underlyingEnumerator;
            private CacheEnumerableState _state;

            /// <summary>
            /// Count of items pulled so far; kept equal to _cached.Count by every place that adds
            /// to the list.
            /// </summary>
            private int _iteratedSoFar;

            /// <summary>
            /// Does not touch the source; nothing is enumerated until an enumerator, Count, the
            /// indexer or CopyTo needs it.
            /// </summary>
            public CacheEnumerable(IEnumerable<T> underlying, bool allowSecondPass = true)
            {
                _underlying = underlying;
                _allowSecondPass = allowSecondPass;
            }

            /// <summary>
            /// Reads the whole source before indexing; an index outside the cached count makes the
            /// list throw ArgumentOutOfRangeException.
            /// </summary>
            T IReadOnlyList<T>.this[int index]
            {
                get
                {
                    EnsureIterated();
                    return _cached[index];
                }
            }
            
            /// <summary>
            /// Cursor that keeps only its position and last value and asks the parent for each
            /// item, so several cursors can read the same source once between them.
            /// </summary>
            internal class CacheEnumerator : IEnumerator<T>
            {
                private readonly CacheEnumerable<T> _parent;
                private T _current;
                /// <summary>
                /// -1 means not started, int.MinValue means disposed, and any other value is the
                /// index of the item in _current.
                /// </summary>
                private int _position = -1;

                public CacheEnumerator(CacheEnumerable<T> parent)
                {
                    _parent = parent;
                }

                public T Current
                {
                    get
                    {
                        switch (_position)
                        {
                            case int.MinValue:
                                throw new ObjectDisposedException("");
                            case -1:
                                throw new InvalidOperationException();
                            default:
                                return _current;
                        }
                    }
                }

                object? IEnumerator.Current => Current;

                /// <summary>
                /// Uses int.MinValue as the disposed marker, which both Current and MoveNext check
                /// before anything else.
                /// </summary>
                public void Dispose()
                {
                    _position = int.MinValue;
                    _current = default;
                }

                /// <summary>
                /// Example over source x, y with a fresh cache: MoveNext reads position 0 from the
                /// source and caches x; a second cursor at position 0 then gets x from the list.
                /// The third MoveNext reaches position 2, finds the end, and returns false.
                /// </summary>
                public bool MoveNext()
                {
                    switch (_position)
                    {
                        case int.MinValue:
                            throw new ObjectDisposedException("");
                        case -1:
                            break;
                        default:
                            break;
                    }

                    // Moves to the next position before asking the parent, so -1 becomes 0 on the
                    // first call.
                    _position += 1;

                    // The parent writes _current, or default(T) at the end of the sequence.
                    return _parent.EnsureWasEverPromotedToAndGet(_position, out _current);
                }

                /// <summary>
                /// Just rewinds the cursor; the items come back from the shared cache and the
                /// source is not read again.
                /// </summary>
                public void Reset()
                {
                    _position = -1;
                    _current = default;
                }
            }

            /// <summary>
            /// Streams through CacheEnumerator while the source is not fully read, and returns the
            /// plain list enumerator once it is, because the cache can no longer grow.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                switch (_state)
                {
                    case CacheEnumerableState.NeverStarted:
                    case CacheEnumerableState.IterationInProgress:
                        // Each caller gets its own cursor over the same shared cache, so the
                        // source is still read only once.
                        if (_allowSecondPass)
                        {
                            // NOTE: this performance could be improved if materialized collection is quickly pushed to _cached in a quick loop only (no final MoveNext() function call for materialization step and so on)
                            return new CacheEnumerator(this);
                        }
                        else
                        {
                            // The flag is set on the first request and never cleared, so the
                            // single pass is counted across all states.
                            if (!_isEnumeratorRequested)
                            {
                                _isEnumeratorRequested = true;
                                return new CacheEnumerator(this);
                            }
                            else
                            {
                                throw new InvalidOperationException("Double enumeration is not allowed for this enumerable");
                            }
                        }
                    case CacheEnumerableState.IterationStopped:
                        // The list enumerator is handed out directly, since the cache no longer
                        // changes.
                        if (_allowSecondPass)
                        {
                            // When iteration is completely done - enumerator can be returned quickly without pointing at CacheEnumerator since all cached are no more extended
                            return _cached.GetEnumerator();
                        }
                        else if (!_isEnumeratorRequested)
                        {
                            _isEnumeratorRequested = true;
                            return _cached.GetEnumerator();
                        }
                        else
                        {
                            throw new InvalidOperationException("Double enumeration is not allowed for this enumerable");
                        }
                    default:
                        throw new InvalidOperationException();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            
        }

        /// <summary>
        /// Adds the non-generic ICollection on top of the cache, so code that checks for
        /// ICollection sees a count; each member reads the whole source first.
        /// </summary>
        internal class CacheEnumerableAsCollection<T>: CacheEnumerable<T>, ICollection
        {
            public CacheEnumerableAsCollection(IEnumerable<T> underlying, bool allowSecondPass = true) : base(underlying, allowSecondPass) {}

            int ICollection.Count
            {
                get
                {
                    EnsureIterated();
                    return _cached.Count;
                }
            }

            bool ICollection.IsSynchronized => false;
            /// <summary>
            /// The wrapper itself is the SyncRoot object, since no separate lock object is kept.
            /// </summary>
            object ICollection.SyncRoot => this;

            /// <summary>
            /// Copies the fully cached list, so array and index checks are those of List&lt;T&gt;.
            /// </summary>
            void ICollection.CopyTo(Array array, int index)
            {
                EnsureIterated();
                ((ICollection)_cached).CopyTo(array, index);
            }
        }

        /// <summary>
        /// Null until IsOldFramework first runs, then holds the result for the rest of the process.
        /// </summary>
        private static bool? _isOldFramework;

        /// <summary>
        /// Read-only collections are returned as they are; anything else gets a lazy caching
        /// wrapper that reads the source at most once.
        /// </summary>
        public static IReadOnlyCollection<T> Cache<T>(this IEnumerable<T> source, bool allowSecondPass = true)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            // Already countable, so no wrapper is made and allowSecondPass has no effect on these
            // sources.
            if (source is IReadOnlyCollection<T> collection) return collection;

            // Runs the one-time version probe on the first call to Cache.
            var isOldFramework = IsOldFramework;

            // Nothing is read here; the first enumeration, Count or CopyTo starts pulling from the
            // source.
            return new CacheEnumerableAsCollection<T>(source, allowSecondPass);
        }

        /// <summary>
        /// Lazily computed and cached: true when the major version of the assembly that defines
        /// Enumerable is 4 or lower.
        /// </summary>
        private static bool IsOldFramework
        {
            get
            {
                if (!_isOldFramework.HasValue)
                {
                    // Reads the running assembly's version, so the answer depends on the runtime
                    // the program runs on, not on the one it was built against.
                    var version = typeof(Enumerable).Assembly.GetName().Version;

                    _isOldFramework = version.Major <= 4;
                }

                return _isOldFramework.Value;
            }
        }

        /// <summary>
        ///
        ///     User defined action <paramref name="whenSingle"/>:
        ///         This action executes with a first element as an argument (and nothing else) when <paramref name="source"/> contains only one item.
        ///         Examples: (1) empty collection has no elements and nothing is executed (2) when there are two elements in <paramref name="source"/> nothing is executed
        /// 
        ///
        ///     User defined action <paramref name="whenMany"/>:
        ///         This action executes with a wrapped <paramref name="source"/> as an argument where first item is already iterated.
        ///         Not executed when <paramref name="source"/> is:
        ///             With one item
        ///             - Contains no items (empty)
        ///
        /// Example: you need to generate Zip from more then one file, but no zip is required if only one file exist
        /// source.SwitchByCount(whenSingle: direct => combineSingleZipFile(first: direct), whenMany: all => ZipAndCombine(all))
        ///
        /// </summary>
        /// <param name="source">Cheap to enumerate (non deferred) collection or an enumerable</param>
        /// <param name="whenSingle">Optional action to execute when <paramref name="source"/>  collection contains one item</param>
        /// <param name="whenMany">Optional action to execute when <paramref name="source"/> collection contains more than one item</param>
        /// <param name="whenNullOrEmpty">Optional action to execute when <paramref name="source"/> is null or contains no items</param>
        public static void SwitchByCount<T>(this IEnumerable<T> source, Action<T> whenSingle, Action<IEnumerable<T>> whenMany,
            Action whenNullOrEmpty = null)
        {
            // NOTE: this can be overloaded to support actions on RO / with params

            switch (source)
            {
                // A read-only collection with a Count is decided without enumerating, and whenMany
                // gets the collection itself, which can be enumerated more than once.
                case IReadOnlyCollection<T> collection:
                    switch (collection.Count)
                    {
                        case 0: whenNullOrEmpty?.Invoke(); break;
                        // Count 1 means First() reads that single item.
                        case 1: whenSingle?.Invoke(collection.First()); break;
                        default: whenMany?.Invoke(collection); break;
                    }
                    break;
                // A null source does not match the type pattern, so it ends up here and is treated
                // as empty.
                default:
                    {
                        // Reads at most two items to decide the branch, so an endless or costly
                        // source is never read to its end here.
                        var enumerator = source?.GetEnumerator() ?? null;
                        switch (enumerator == null ? false : enumerator.MoveNext())
                        {
                            case false:
                                whenNullOrEmpty?.Invoke();
                                enumerator?.Dispose();
                                break;
                            case true:
                                // Kept before the second MoveNext, which moves Current past it.
                                var first = enumerator.Current;
                                // Example: source 4, 9, 2 gets true again, so whenMany is called
                                // and sees 4, then 9 and 2; source 4 alone gets false and
                                // whenSingle receives 4.
                                switch (enumerator.MoveNext())
                                {
                                    case false:
                                        whenSingle?.Invoke(first);
                                        break;
                                    // The wrapper holds the open enumerator, which is already on
                                    // the second item, and puts first back in front; it can be
                                    // enumerated only once.
                                    case true:
                                        // NOTE if user code fails to use enumerable argument and uses source instead, it will fail since enumerator is already used)
                                        whenMany?.Invoke(new ContinueEnumerable<T>(innerEnumerable: source, innerEnumerator: enumerator, first: first));
                                        break;
                                }
                                // Disposed after the callback returns, so the wrapper must be
                                // enumerated inside whenMany and not saved for later use.
                                enumerator.Dispose();

                                // NOTE Simple "SwitchCount" overload supports capturing the source enumerable itself. 
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returning form of the two-item check: all three delegates are required so that every
        /// branch has a value to return.
        /// </summary>
        public static TR SwitchByCount<T, TR>(this IEnumerable<T> source, Func<T, TR> whenSingle,
            Func<IEnumerable<T>, TR> whenMany, Func<TR> whenNullOrEmpty)
        {
            // Checked before the source is touched, so a missing delegate fails even for an empty
            // or null source.
            if (whenSingle == null) throw new ArgumentNullException(nameof(whenSingle));
            if (whenMany == null) throw new ArgumentNullException(nameof(whenMany));
            if (whenNullOrEmpty == null) throw new ArgumentNullException(nameof(whenNullOrEmpty));

            switch (source)
            {
                // Countable sources pick the branch by Count; whenMany then gets the same
                // collection object.
                case IReadOnlyCollection<T> collection:
                    switch (collection.Count)
                    {
                        case 0: return whenNullOrEmpty();
                        case 1: return whenSingle(collection.First());
                        default: return whenMany(collection);
                    }
                default:
                    {
                        // Null source gives a null enumerator, and the condition below turns that
                        // into the empty branch.
                        var enumerator = source?.GetEnumerator() ?? null;
                        switch (enumerator == null ? false : enumerator.MoveNext())
                        {
                            case false:
                                return whenNullOrEmpty();
                            case true:
                                var first = enumerator.Current;
                                // At this point first is the source's first item; a true result
                                // means the enumerator now sits on the second item, which is what
                                // the wrapper expects.
                                switch (enumerator.MoveNext())
                                {
                                    // NOTE if user code fails to use enumerable argument and uses source instead, it will fail since enumerator is already used)
                                    // For the same reason source is not used in the return below here, even though we have it available
                                    case false:
                                        return whenSingle(first);
                                    case true:
                                        // The wrapper is passed without the method disposing the
                                        // enumerator, so the callback can still enumerate it, or
                                        // return something that does so later, once.
                                        return whenMany(new ContinueEnumerable<T>(innerEnumerable: source, innerEnumerator: enumerator, first: first));
                                }

                            // NOTE Simple "SwitchCount" overload supports capturing the source enumerable itself. 
                        }
                    }
            }
        }

        /// <summary>
        /// Branches only on empty versus non-empty, reading at most one item from a lazy source
        /// before calling whenAny.
        /// </summary>
        public static void SwitchByCount<T>(this IEnumerable<T> source, Action<IEnumerable<T>> whenAny, Action whenNullOrEmpty = null)
        {
            switch (source)
            {
                // This overload tests for a read-only list, so a read-only collection that is not
                // a list takes the enumerator path below.
                case IReadOnlyList<T> collection:
                    switch (collection.Count)
                    {
                        case 0: whenNullOrEmpty?.Invoke(); break;
                        default: whenAny?.Invoke(collection); break;
                    }
                    break;
                default:
                    {
                        // One MoveNext is enough to tell empty from non-empty; a null source gives
                        // null and counts as empty.
                        var enumerator = source?.GetEnumerator() ?? null;
                        switch (enumerator == null ? false : enumerator.MoveNext())
                        {
                            case false:
                                whenNullOrEmpty?.Invoke();
                                enumerator?.Dispose();
                                break;
                            // The enumerator already sits on the first item, which matches the
                            // wrapper form without a held first item that reads Current before
                            // advancing.
                            case true:
                                //NOTE Here we use overload without third argument for "alreadyTakenFirst", since Any does not yet take the first off
                                whenAny?.Invoke(new ContinueEnumerable<T>(innerEnumerable: source, innerEnumerator: enumerator));
                                // Disposed after whenAny returns, so the wrapper is only usable
                                // inside the callback.
                                enumerator.Dispose();

                                // NOTE Simple "SwitchCount" overload supports capturing the source enumerable itself. 
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returning form of the empty check; both delegates are required and are checked before
        /// the source is read.
        /// </summary>
        public static TR SwitchByCount<T, TR>(this IEnumerable<T> source, Func<IEnumerable<T>, TR> whenAny, Func<TR> whenNullOrEmpty)
        {
            if (whenAny == null) throw new ArgumentNullException(nameof(whenAny));
            if (whenNullOrEmpty == null) throw new ArgumentNullException(nameof(whenNullOrEmpty));

            // Countable sources take the Count path and whenAny gets the collection itself; Count
            // 0 picks whenNullOrEmpty.
            switch (source)
            {
                case IReadOnlyCollection<T> collection:
                    switch (collection.Count)
                    {
                        case 0: return whenNullOrEmpty();
                        default: return whenAny(collection);
                    }
                default:
                    {
                        // A lazy source has only its first item read; after a true MoveNext the
                        // enumerator is on that item, ready for the wrapper.
                        var enumerator = source?.GetEnumerator() ?? null;
                        switch (enumerator == null ? false : enumerator.MoveNext())
                        {
                            case false:
                                return whenNullOrEmpty();
                            // The wrapper yields the first item first because it starts from the
                            // enumerator's current item, and it continues through the rest of the
                            // source.
                            case true:
                                //NOTE Here we use overload without third argument for "alreadyTakenFirst", since Any does not yet take the first off
                                return whenAny(new ContinueEnumerable<T>(innerEnumerable: source, innerEnumerator: enumerator));
                        }
                    }
            }
        }
    }
}
