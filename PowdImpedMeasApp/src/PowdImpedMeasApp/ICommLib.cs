/*
 * Generic connection contract: search, open with settings, close, send and receive.
 */
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
  internal interface ICommLib<T, C, R>
  {
    List<T> Search(ICommSearchCondition condition);

    bool Open(C connectInfo);

    void Close();

    bool IsOpen();

    /// <summary>
    /// The command type T is the same type that Search returns as results.
    /// </summary>
    bool Send(T command);

    bool Receive(out R result);
  }
}
