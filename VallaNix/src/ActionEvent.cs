/*
 * Enumerates action event kinds, numbered from zero, with END as the final member.
 */
using Realms;

namespace VallaNix
{
    public enum ActionEvent { LASTAUS = 0, PURKU, LASTAUSPURKU, END };
}
