/*
 * Bit flags for order fields that combine with |, e.g. Customer | Cargo = 0b1100 = 12.
 */
using System;

namespace VallaNix
{
    [Flags]
    public enum OpenOrderFields
    {
        None = 0b0,
        DepartureLocation = 0b1,
        DestinationLocation = 0b10,
        Customer = 0b100,
        Cargo = 0b1000,
        Unit = 0b10000,
        Amount = 0b100000,
    }
}
