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
  }
}
