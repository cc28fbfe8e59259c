/*
 * Int32-backed enums classify network errors as send or receive, and connection states.
 */
using System;
enum NetErrorType : Int32
{
    eSendError = 0,
    eRecvError = 1
}

enum NetStatue : Int32
{
    eDISCONNECT = 0,
    eWORKING = 1,
    eTRANSERROR = 2
}
