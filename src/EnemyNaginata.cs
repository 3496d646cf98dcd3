/*
 * Melee enemy that reuses EnemyMelee behaviour unchanged, adding no members.
 */
using UnityEngine;

public class EnemyNaginata : EnemyMelee
{
}
