using UnityEngine;

/// <summary>
/// Whatever runs an Attacks set (a player, a powerup, a trap, an effect spawner): where its effects
/// spawn, which way it faces, and the modifier stacks its attacks use. An effect id of -1 asks
/// about no effect in particular.
/// </summary>
public interface IAttacksOwner
{
	Vector2 GetAttackSpawnNode(int forEffectId);
	Quaternion GetFaceRotation(int forEffectId);
	bool GetFlipped(int forEffectId = -1);
	GameObject GetAttackSpawner(int forEffectId);
	PlayerData GetAttackSpawnerPlayer();
	ValueModifierStack GetDamageModifierStack(bool isSpecial);
	ValueModifierStack GetCooldownModifierStack(bool isSpecial = false);
	ValueModifierStack GetAttackSpeedModifierStack(bool isSpecial = false);
	bool GetSpawnCooldownEffect();
}
