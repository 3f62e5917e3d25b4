using System;
using System.Threading;
using ObservableOperators;

var timeout = TimeSpan.FromSeconds(10);

// A buffer of 3 gets 5 values: a late subscriber gets the last 3 replayed, then the live one.
var replay = new ReplaySubject<int>(3);
for (var value = 1; value <= 5; value++) {
  replay.OnNext(value);
}
var replayed = new CountdownEvent(4);
replay.Subscribe(value => {
  Console.WriteLine($"late subscriber: {value}");
  replayed.Signal();
});
replay.OnNext(6);
replay.OnCompleted();
if (!replayed.Wait(timeout)) {
  Console.Error.WriteLine("timed out waiting for the replay");
  return 1;
}

// Merge two subjects, keep the values over 1, multiply them by 10, and pair each with itself and one more.
var first = new ReplaySubject<int>(0);
var second = new ReplaySubject<int>(0);
var pipeline =
  from n in first.Merge(second)
  where n > 1
  select n * 10 into tens
  from part in new[] { tens, tens + 1 }
  select $"{tens} -> {part}";
var piped = new CountdownEvent(8);
pipeline.Subscribe(line => {
  Console.WriteLine($"pipeline: {line}");
  piped.Signal();
});
for (var value = 1; value <= 3; value++) {
  first.OnNext(value);
}
second.OnNext(4);
second.OnNext(5);
first.OnCompleted();
second.OnCompleted();
if (!piped.Wait(timeout)) {
  Console.Error.WriteLine("timed out waiting for the pipeline");
  return 1;
}
return 0;
