/*
 * Four spell effect kinds, numbered 0 to 3 in declaration order.
 */
using Lidgren.Network;

internal enum SpellEffectType
{
	EFFECT_TYPE_GROWING_SPHERE,
	EFFECT_TYPE_IMPLOSION,
	EFFECT_TYPE_PROJECTILE,
	EFFECT_TYPE_TARGETED,
}
