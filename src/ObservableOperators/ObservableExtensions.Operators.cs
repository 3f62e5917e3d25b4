using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;

namespace ObservableOperators {
  internal static partial class ObservableExtensions {
    internal partial class SelectManyObserver<TSource, TCollection, TResult> {
      /// <summary>
      /// Passes on each item of the value's collection, in order, through resultSelector.
      /// </summary>
      public override Unit Invoke(TSource value) {
        foreach (var item in collectionSelector(value)) {
          observer.OnNext(resultSelector(value, item));
        }
        return null;
      }
    }
    internal static IDisposable Subscribe<TSource>(this IObservable<TSource> source, Action<TSource> action) {
      return CommonExtensions.SubscribeToObservable<TSource>(source, new ActionToFSharpFunc<TSource>(action));
    }
    internal static IObservable<TSource> Where<TSource>(this IObservable<TSource> source, Func<TSource, bool> predicate) {
      return ObservableModule.Filter<TSource>(new PredicateToFSharpFunc<TSource>(predicate), source);
    }
    internal static IObservable<TResult> Select<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector) {
      return ObservableModule.Map<TSource, TResult>(new FuncToFSharpFunc<TSource, TResult>(selector), source);
    }
    /// <summary>
    /// The form that C# query syntax calls for a second from clause.
    /// </summary>
    internal static IObservable<TResult> SelectMany<TSource, TCollection, TResult>(this IObservable<TSource> source, Func<TSource, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector) {
      return new SelectManyObservable<TResult, TSource, TCollection>(source, collectionSelector, resultSelector);
    }
    /// <summary>
    /// Folds the sources into source from the left; the invoker holds itself as merge so that
    /// MergeObservablesFunc can recurse through it.
    /// </summary>
    internal static IObservable<TSource> Merge<TSource>(this IObservable<TSource> source, params IObservable<TSource>[] sources) {
      var merge = new MergeDirectInvoker(null);
      merge.merge = merge;
      return FSharpFunc<IObservable<TSource>, FSharpList<IObservable<TSource>>>.InvokeFast<IObservable<TSource>>(
        merge.DirectInvoke<TSource, IObservable<TSource>>(), source, ListModule.OfArray<IObservable<TSource>>(sources));
    }
  }
}
