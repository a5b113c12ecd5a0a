/*
 * Declares a character controller that adds no members beyond CharacterControllerBase.
 */
using UnityEngine;
using MovementEffects;

public class ZalvanoController : CharacterControllerBase
{
	
}
