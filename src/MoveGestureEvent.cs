/*
 * Kinds of move gesture, with None meaning no gesture occurred.
 */
namespace Tordaria.Modlist
{
    internal enum MoveGestureEvent { None, Tap, PickUp, Place }
}
