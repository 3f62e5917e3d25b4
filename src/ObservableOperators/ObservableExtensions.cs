/*
 * Adapters and closures used by the observable extension methods. The three ToFSharpFunc classes
 * wrap .NET delegates as F# functions so they can be passed to F# library calls.
 * SelectManyObservable subscribes to its source through a SelectManyObserver that holds both
 * selectors and the downstream observer, and returns that subscription wrapped in
 * SubscriptionDisposable. MergeObservablesFunc and the MergeDirectInvoker pair fold a list of
 * observables into one by merging them in pairs from left to right.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObservableOperators {
  internal static partial class ObservableExtensions {
    /// <summary>
    /// Each Invoke runs the wrapped action once and returns null, which stands for F# unit.
    /// </summary>
    internal class ActionToFSharpFunc<TSource> : FSharpFunc<TSource, Unit> {
      public Action<TSource> action;
      internal ActionToFSharpFunc(Action<TSource> action) {
        this.action = action;
      }
      public override Unit Invoke(TSource arg00) {
        action(arg00);
        return null;
      }
    }
    internal class PredicateToFSharpFunc<TSource> : FSharpFunc<TSource, bool> {
      public Func<TSource, bool> predicate;
      internal PredicateToFSharpFunc(Func<TSource, bool> predicate) {
        this.predicate = predicate;
      }
      public override bool Invoke(TSource arg00) {
        return predicate(arg00);
      }
    }
    /// <summary>
    /// Forwards the argument to the delegate and returns its result unchanged.
    /// </summary>
    internal class FuncToFSharpFunc<TSource, TResult> : FSharpFunc<TSource, TResult> {
      public Func<TSource, TResult> func;
      internal FuncToFSharpFunc(Func<TSource, TResult> func) {
        this.func = func;
      }
      public override TResult Invoke(TSource arg00) {
        return func(arg00);
      }
    }
    internal partial class SelectManyObserver<TSource, TCollection, TResult> : FSharpFunc<TSource, Unit> {
      /// <summary>
      /// These fields are captured per subscription. Each call to SelectManyObservable.Subscribe
      /// builds a new SelectManyObserver with that subscriber as its observer.
      /// </summary>
      public Func<TSource, IEnumerable<TCollection>> collectionSelector;
      public Func<TSource, TCollection, TResult> resultSelector;
      public IObserver<TResult> observer;
      internal SelectManyObserver(Func<TSource, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector, IObserver<TResult> observer) {
        this.collectionSelector = collectionSelector;
        this.resultSelector = resultSelector;
        this.observer = observer;
      }
    }
    /// <summary>
    /// Wraps the subscription returned for the source, so disposing the result unsubscribes from
    /// the source itself.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class SubscriptionDisposable : IDisposable {
      public IDisposable disposable;

      public SubscriptionDisposable(IDisposable disposable) {
        this.disposable = disposable;
      }
      public void Dispose() {
        disposable.Dispose();
      }
    }
    /// <summary>
    /// Stores the source and the selectors but does no work until Subscribe is called. Every
    /// Subscribe call subscribes to the source again.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class SelectManyObservable<TResult, TSource, TCollection> : IObservable<TResult> {
      public IObservable<TSource> source;

      public Func<TSource, IEnumerable<TCollection>> collectionSelector;

      public Func<TSource, TCollection, TResult> resultSelector;

      public SelectManyObservable(IObservable<TSource> source, Func<TSource, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector) {
        this.source = source;
        this.collectionSelector = collectionSelector;
        this.resultSelector = resultSelector;
      }

      public IDisposable Subscribe(IObserver<TResult> observer) {
        var disposable = CommonExtensions.SubscribeToObservable<TSource>(source, new SelectManyObserver<TSource,TCollection,TResult>(collectionSelector,resultSelector,observer));
        return new SubscriptionDisposable(disposable);
      }
    }
    /// <summary>
    /// Two-argument closure that folds sources into source. An F# list whose TailOrNull is null is
    /// the empty list, so the recursion stops there and returns the observable built so far.
    /// Example: source s and list [x; y] give Merge(s, x), then Merge(Merge(s, x), y), and the
    /// empty tail then returns that result.
    /// </summary>
    [Serializable]
    internal class MergeObservablesFunc<a,b> : OptimizedClosures.FSharpFunc<IObservable<a>,FSharpList<b>,IObservable<a>> where b : IObservable<a> {
      public object merge;
      internal MergeObservablesFunc(object merge) {
        this.merge = merge;
      }
      public override IObservable<a> Invoke(IObservable<a> source, FSharpList<b> sources) {
        if (sources.TailOrNull == null) {
          return source;
        }
        var tl = sources.TailOrNull;
        var hd = sources.HeadOrDefault;
        var merged = ObservableModule.Merge<a>(source, hd);
        // The recursion goes through merge, cast to MergeDirectInvokerBase, which builds a fresh
        // MergeObservablesFunc for the same type arguments. merge must hold a
        // MergeDirectInvokerBase, or the cast throws InvalidCastException.
        return FSharpFunc<IObservable<a>, FSharpList<b>>.InvokeFast<IObservable<a>>(((MergeDirectInvokerBase)merge).DirectInvoke<a,b>(),merged,tl);
      }
    }
    /// <summary>
    /// Lets a generic function be obtained at chosen type arguments from a non-generic object,
    /// which is how MergeObservablesFunc calls itself recursively.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal abstract class MergeDirectInvokerBase {
      internal abstract FSharpFunc<IObservable<a>, FSharpFunc<FSharpList<b>, IObservable<a>>> DirectInvoke<a, b>() where b : IObservable<a>;
      public MergeDirectInvokerBase() {
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class MergeDirectInvoker : MergeDirectInvokerBase {
      public object merge;

      public MergeDirectInvoker(object merge) {
        this.merge = merge;
      }
      internal override FSharpFunc<IObservable<a>, FSharpFunc<FSharpList<b>, IObservable<a>>> DirectInvoke<a, b>() {
        return new MergeObservablesFunc<a, b>(merge);
      }
    }
  }
}
