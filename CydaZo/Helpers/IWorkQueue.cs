/*
 * Accepts actions as work items, with explicit calls to start and stop processing.
 */
using System;

namespace CydaZo.Helpers;

public interface IWorkQueue
{
    void Start();
    void Stop();
    void AddWork(Action action);
}
