/*
 * Severity levels for messages, ordered from Debug up to Exception.
 */
using System;
namespace EvroLin
{
    public enum OBRILOR_MessageLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Exception
    }
}
