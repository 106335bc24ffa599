/*
 * A concrete TimedProjectileWeapon with no members of its own.
 */
using Beebyte.Obfuscator;
using Newtonsoft.Json;

[Skip, JsonObject(MemberSerialization.OptIn)]
public class RocketProjectileWeapon : TimedProjectileWeapon
{
}
