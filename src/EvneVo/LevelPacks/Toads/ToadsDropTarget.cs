/*
 * Adds no members to DropTargetController; it exists so the Toads drop-target registry can hold
 * its own type.
 */
using UnityEngine;

public class ToadsDropTarget : DropTargetController {
}
