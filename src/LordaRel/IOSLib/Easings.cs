namespace LordaRel.IOSLib
{
}
