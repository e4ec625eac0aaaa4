/*
 * Defines the PerfMon class, holding only a parameterless constructor.
 */
using LordaRel.CS;
using OBLADOR;
using MainSpace;
using OpenTK;

namespace LordaRel.IOSLib
{
public class PerfMon
{
public PerfMon ()
{
}
}
} // end LordaRel.IOSLib
