/*
 * Extension methods over sequences and collections for filtering, emptiness and equality checks,
 * minimum or maximum by key, concatenation, duplicate detection, bulk add or remove, and list
 * reordering. Most methods check their arguments through ThrowHelper. They then either enumerate
 * the source once themselves or return a lazy LINQ or iterator sequence. Append and Prepend check
 * arguments in the public method and hand off to a private iterator, so null arguments fail at the
 * call. AppendAll and PrependAll are iterators themselves, so their checks run only when
 * enumeration starts. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JaldeMex.Collections.Generic
{
    /// <summary>
    /// Provides IEnumerable extensions
    /// </summary>
    public static class CollectionExtensions
    {
        #region Predicates

        public static IEnumerable<TSource> Exclude<TSource>(this IEnumerable<TSource> source, TSource element)
            where TSource : class
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // TSource is constrained to class, so != here compares references. Only the very
            // instance passed is dropped, even if another element is equal by Equals or by an
            // overloaded operator, and a null element drops every null. The filter is lazy, but
            // the null check on source runs at the call.
            return source.Where(i => i != element);
        }

        public static bool IsEmpty<TSource>(this IEnumerable<TSource> source)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // A collection reports Count without being enumerated. Any other sequence is probed by
            // Any, which moves at most one element, so a lazy source may have run part of its
            // work.
            var collection = source as ICollection<TSource>;
            if (collection != null)
                return collection.Count == 0;

            return !source.Any();
        }

        #endregion
        #region Conversion

        public static bool AllEqual<TSource>(this IEnumerable<TSource> source)
        {
            // Uses the default equality of TSource; the comparer overload does the work.
            return AllEqual(source, EqualityComparer<TSource>.Default);
        }

        /// <summary>
        /// Determines whether IEnumerable contains elements that are the same
        /// </summary>
        /// <remarks>
        /// SimpleTypes and string values:
        /// ------------------------------------------
        /// There is a nice wrinkle with structs in C# - they don't offer reference equality.
        /// Consider the following code:
        ///    int x = 5;
        ///    int y = 5;
        ///    Console.WriteLine(x == y);  // Writes "True"
        ///    Console.WriteLine(x.Equals(y));  // Writes "True"
        ///    Console.WriteLine(object.ReferenceEquals(x, y));   // Writes "False" on all known CLR 
        ///                                                       // implementations, but the C# spec allows 
        ///                                                       // this to be True or False
        ///                                                       // See http://stackoverflow.com/questions/3195884/is-boxed-valuetype-guaranteed-to-be-different
        ///
        /// Reference Types:
        /// ------------------------------------------
        /// Similarly: x.Equals(y) where x, y are of type String compares strings on character level
        /// (likely to be slow or slower than AreEqualsPerReference) 
        /// ReferenceEquals(x, y) compares by reference whether x, y are the same instance, 
        /// which is fastest of both.
        /// Javaish solution: instead of x.Equals(), use x == y, since strings are immutable so 
        /// equality comparison is not really different from reference equality. 
        /// See: http://stackoverflow.com/questions/529050/should-net-string-equals-be-implemented-using-operator
        /// </remarks>
        public static bool AllEqual<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");
            ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

            // Every later element is compared with the first, not with its neighbour. For {2, 2,
            // 3}, 2 against 2 passes, then 3 against 2 fails and false returns at once without
            // reading further. Empty and single-element sequences give true.
            using (var e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                    return true; //empty structure have only equal elements

                var cur = e.Current;
                while (e.MoveNext())
                    if (!comparer.Equals(e.Current, cur))
                        return false;

                return true;
            }
        }

        public static ReadOnlyCollection<TSource> ToReadOnlyCollection<TSource>(this IEnumerable<TSource> source)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // ToList copies the elements once, so the result is a snapshot: later changes to
            // source are not seen, while reference-type elements are still the same objects.
            return new ReadOnlyCollection<TSource>(source.ToList());
        }

        /// <summary>
        /// Provides C#-like Zip (combine 2 sequences pairwise)
        /// </summary>
        public static IEnumerable<Tuple<TFirst, TSecond>> Zip<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second)
        {
            ThrowHelper.ThrowIfArgumentNull(first, "first");
            ThrowHelper.ThrowIfArgumentNull(second, "second");

            // This call passes a result selector, so it binds to Enumerable.Zip with Tuple.Create
            // rather than to this method; pairing stops when the shorter sequence ends.
            return first.Zip(second, Tuple.Create);
        }

        #endregion
        #region Aggregation

        public static TSource MinBy<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, TValue> selector)
        {
            // Uses the default ordering of TValue.
            return MinBy(source, selector, Comparer<TValue>.Default);
        }

        public static TSource MinBy<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, TValue> selector, IComparer<TValue> comparer)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");
            ThrowHelper.ThrowIfArgumentNull(selector, "selector");
            ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

            // The selector runs once per element, and the best key found so far is kept, so each
            // new key is compared against one stored key.
            using (var enumerator = source.GetEnumerator())
            {
                // An empty source returns default(TSource), such as null or 0, which cannot be
                // told apart from a real element with that value.
                if (!enumerator.MoveNext())
                    return default(TSource);

                var firstMinSource = enumerator.Current;
                var firstMinValue = selector.Invoke(firstMinSource);

                while (enumerator.MoveNext())
                {
                    var currValue = selector.Invoke(enumerator.Current);
                    // Strict < keeps the earliest element among ties: keys {3, 1, 1} return the
                    // element at index 1.
                    if (comparer.Compare(currValue, firstMinValue) < 0)
                    {
                        firstMinValue = currValue;
                        firstMinSource = enumerator.Current;
                    }
                }

                return firstMinSource;
            }
        }

        public static TSource MaxBy<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, TValue> selector)
        {
            return MaxBy(source, selector, Comparer<TValue>.Default);
        }

        public static TSource MaxBy<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, TValue> selector, IComparer<TValue> comparer)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");
            ThrowHelper.ThrowIfArgumentNull(selector, "selector");
            ThrowHelper.ThrowIfArgumentNull(comparer, "comparer");

            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                    return default(TSource);

                var firstMaxSource = enumerator.Current;
                var firstMaxValue = selector.Invoke(firstMaxSource);

                while (enumerator.MoveNext())
                {
                    var currValue = selector.Invoke(enumerator.Current);
                    // Strict > keeps the earliest of equal maxima, mirroring MinBy: keys {5, 2, 5}
                    // return the first element.
                    if (comparer.Compare(currValue, firstMaxValue) > 0)
                    {
                        firstMaxValue = currValue;
                        firstMaxSource = enumerator.Current;
                    }
                }

                return firstMaxSource;
            }
        }

        #endregion
        #region set operations

        public static IEnumerable<TSource> Append<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // Checking here and then delegating to the iterator makes a null source throw at the
            // call instead of at the first MoveNext.
            return AppendImpl(source, value);
        }

        public static IEnumerable<TSource> AppendAll<TSource>(this IEnumerable<TSource> sourceCollection, IEnumerable<TSource> tailCollection)
        {
            ThrowHelper.ThrowIfArgumentNull(sourceCollection, "sourceCollection");
            ThrowHelper.ThrowIfArgumentNull(tailCollection, "tailCollection");

            // Each enumeration of the result reads both sequences again in order; nothing is
            // buffered.
            foreach (var item in sourceCollection)
                yield return item;

            foreach (var item in tailCollection)
                yield return item;
        }

        public static IEnumerable<TSource> Prepend<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            return PrependImpl(source, value);
        }

        public static IEnumerable<TSource> PrependAll<TSource>(this IEnumerable<TSource> sourceCollection, IEnumerable<TSource> headCollection)
        {
            ThrowHelper.ThrowIfArgumentNull(sourceCollection, "sourceCollection");
            ThrowHelper.ThrowIfArgumentNull(headCollection, "headCollection");

            // Head items come first, then the source, both read afresh on each enumeration.
            foreach (var item in headCollection)
                yield return item;

            foreach (var item in sourceCollection)
                yield return item;
        }

        public static bool AreAnyDuplicates<TSource>(this IEnumerable<TSource> sourceCollection)
        {
            ThrowHelper.ThrowIfArgumentNull(sourceCollection, "sourceCollection");

            // HashSet.Add returns false for a value already present under the default comparer,
            // and Any stops at that first repeat. For {1, 2, 1, 3}, enumeration stops at the third
            // element and 3 is never read. A second null also counts as a duplicate.
            var mySet = new HashSet<TSource>();
            return sourceCollection.Any(element => !mySet.Add(element));
        }

        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            ThrowHelper.ThrowIfArgumentNull(target, "target");
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // Elements are added one at a time through ICollection.Add, so the target's own rules
            // on duplicates or read-only state apply to each element.
            foreach (var element in source)
                target.Add(element);
        }

        public static void RemoveRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            ThrowHelper.ThrowIfArgumentNull(target, "target");
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // The bool result of Remove is ignored, so an element not in target leaves it
            // unchanged. In collections like List<T>, each source element removes at most one
            // matching entry.
            foreach (var element in source)
                target.Remove(element);
        }

        #endregion
        #region Modification

        public static void Move<T>(this IList<T> source, int oldIndex, int newIndex)
        {
            ThrowHelper.ThrowIfArgumentNull(source, "source");

            // ObservableCollection gets its own Move, so subscribers see one Move notification
            // rather than a separate remove and add.
            var observableCollection = source as ObservableCollection<T>;
            if (observableCollection != null)
            {
                observableCollection.Move(oldIndex, newIndex);
            }
            else
            {
                // newIndex is applied after the removal. For [a, b, c], Move(0, 2) first removes a
                // to give [b, c], then inserts a at index 2 to give [b, c, a].
                var item = source[oldIndex];

                source.RemoveAt(oldIndex);
                source.Insert(newIndex, item);
            }

        }

        #endregion

        #region Private methods

        private static IEnumerable<TSource> AppendImpl<TSource>(IEnumerable<TSource> source, TSource value)
        {
            foreach (var item in source)
                yield return item;

            yield return value;
        }

        private static IEnumerable<TSource> PrependImpl<TSource>(IEnumerable<TSource> source, TSource value)
        {
            yield return value;

            foreach (var item in source)
                yield return item;
        }

        #endregion
    }
}
