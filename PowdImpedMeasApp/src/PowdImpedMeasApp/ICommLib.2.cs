/*
 * Generic library contract in which A is the item type that Search returns, S is the connection
 * info that Open takes, and C is the command and result type.
 */
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    interface ICommLib<A,S,C>
    {
        List<A> Search(ICommSearchCondition condition);
        bool Open(S connectInfo);
        void Close();
        bool IsOpen();
        bool Send(C command);
        bool Receive(out C result);
    }
}
