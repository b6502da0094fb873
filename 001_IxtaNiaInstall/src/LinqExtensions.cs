/*
 * Join helpers built on GroupJoin that fill an unmatched side with default, plus a lazy
 * DistinctBy.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace IxtaNia.Install
{
	internal static class LinqExtensions
	{
		public static IEnumerable<TResult> LeftOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
		{
			// Each outer item appears once for each matching inner item, or once paired with
			// default when nothing matches.
			return outer.GroupJoin(inner, o => outerKeySelector(o), i => innerKeySelector(i), (o, g) => new { o, g })
						.SelectMany(c => c.g.DefaultIfEmpty(), (c, i) => resultSelector(c.o, i));
		}

		public static IEnumerable<TResult> RightOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
		{
			// Mirror of LeftOuterJoin: every inner item is kept, paired with default when no outer
			// key matches.
			return inner.GroupJoin(outer, i => innerKeySelector(i), o => outerKeySelector(o), (i, g) => new { i, g })
						.SelectMany(c => c.g.DefaultIfEmpty(), (c, o) => resultSelector(o, c.i));
		}

		public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
		{
			// Adds the inner items whose key no outer item has to the left join. Outer {1,2}
			// joined on value with inner {2,3} gives (1,default), (2,2), (default,3). Outer is
			// enumerated twice.
			var outerKeys = outer.Select(outerKeySelector).ToHashSet();
			return outer.LeftOuterJoin(inner, outerKeySelector, innerKeySelector, resultSelector)
				.Concat(inner.Where(i => !outerKeys.Contains(innerKeySelector(i))).Select(i => resultSelector(default, i)));
		}

		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			// Keeps the first element seen for each key and yields elements as they arrive.
			var seenKeys = new HashSet<TKey>();
			foreach (TSource element in source)
			{
				if (seenKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}
	}
}
