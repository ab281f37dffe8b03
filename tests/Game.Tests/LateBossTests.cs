using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

/// <summary>Late bosses and the secret puzzles (shared builders here; the bosses in the other parts).</summary>
public partial class LateBossTests : TestBase
{
    static Vector3 V(float x, float y) => new Vector3(x, y, 0f);

    static void StepUntil(Func<bool> done, float max = 60f) => Until(done, Mathf.RoundToInt(max * 60f));

    static SoundEffects Sfx(Component c) => Scenes.Sound("sfx", c.transform);

    // A level: managers, camera, a long floor (top at y -0.5) and the player; bosses overlap the player without pushing.
    static PlayerController Arena(float x)
    {
        Scenes.IgnoreLayers("Enemy", "Player");
        return GroundLevel(V(x, 0f), V(0f, -1f), new Vector2(400f, 1f));
    }

    static T Spawn<T>(GameObject prefab, Vector3 pos) where T : Component
        => Object.Instantiate(prefab, pos, Quaternion.identity).GetComponentInChildren<T>();

    static List<GameObject> Spawned(string prefab) => Engine.LiveObjects().Where(g => g.name == prefab + "(Clone)").ToList();

    // One taunt: S held on the ground for a few frames, then released.
    static void Taunt() => Hold("<Keyboard>/s", 3, 3);

    static T Zone<T>(float x) where T : Component => Trigger<T>(V(x, 0f), 4f, 4f);
}
