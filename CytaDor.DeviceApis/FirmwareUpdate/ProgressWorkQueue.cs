/*
 * Runs queued actions one at a time, in the order they were added, on a single long-running
 * background task. AddWork can be called from any thread. Actions added before Start wait until
 * Start launches the consumer loop. Stop ends the loop by setting exit and cancelling the blocking
 * Take, then discards pending actions without running them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
   public interface IProgressWorkQueue
   {
      void Start();
      void Stop();
      void AddWork(Action action);
   }

   [ExcludeFromCodeCoverage]
   public class ProgressWorkQueue : IProgressWorkQueue
   {
      private readonly BlockingCollection<Action> actionQueue;
      private readonly CancellationTokenSource cancellationTokenSource;
      private readonly string name;
      private readonly bool extendedLogging;
      /// <summary>
      /// Checked before each Take. Stop sets it so the loop ends instead of waiting again.
      /// </summary>
      private bool exit;

      public ProgressWorkQueue(string name, bool extendedLogging = true)
      {
         this.name = name;
         this.extendedLogging = extendedLogging;
         actionQueue = new BlockingCollection<Action>();
         cancellationTokenSource = new CancellationTokenSource();
      }

      public void AddWork(Action action)
      {
         ExtendedLog(name + ": Adding work to WorkQueue");
         actionQueue.Add(action);
      }

      public void Start()
      {
         Trace.WriteLine(name + ": Starting WorkQueue");

         Task.Factory.StartNew(() =>
            {
               while (!exit)
               {
                  try
                  {
                     // Blocks until an action arrives or Stop cancels the token. The cancellation
                     // surfaces as an exception and is handled by the catch below.
                     var action = actionQueue.Take(cancellationTokenSource.Token);
                     if (action != null)
                     {
                        ExtendedLog(name + ": got work");
                        action();
                     }
                  }
                  catch (Exception ex)
                  {
                     // An exception after Stop is the expected cancellation. Any other exception,
                     // including one thrown by an action, is traced and the loop goes on.
                     if (exit)
                     {
                        Trace.WriteLine(name + ": action cancelled - plugin disposed");
                     }
                     else
                     {
                        Trace.WriteLine(name + ": action failed: " + ex);
                     }
                  }
               }

            }, TaskCreationOptions.LongRunning)
            .ContinueWith(t => { Trace.WriteLine(name + ": Got an exception"); }, TaskContinuationOptions.OnlyOnFaulted);
      }

      public void Stop()
      {
         Trace.WriteLine(name + ": Stopping WorkQueue");
         exit = true;
         cancellationTokenSource.Cancel();

         // Drains the queue so actions still waiting after Stop are dropped unrun.
         while (actionQueue.TryTake(out _))
         {
         }
      }

      private void ExtendedLog(string message)
      {
         if (extendedLogging)
         {
            Trace.WriteLine(message);
         }
      }
   }
}
