// Stand-in for the game's classes that the plug-in uses, with plain bodies.
using UnityEngine;
using Unity.Netcode;

public class HoarderBugAI : NetworkBehaviour
{
    public int enemyHP;
    public bool isEnemyDead;
    public int currentBehaviourStateIndex;
    public float angryTimer;
    public AudioSource creatureSFX, creatureVoice;

    public virtual void Update() { }

    public virtual void HitEnemy(int force)
    {
        enemyHP -= force;
        if (enemyHP <= 0) KillEnemy();
    }

    public virtual void OnCollideWithPlayer() => HitPlayerServerRpc();

    public void HitPlayerServerRpc() => Debug.Log($"{name} bites the player");

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        Debug.Log($"{name} dies");
    }

    public void KillEnemyClientRpc(bool destroy) => KillEnemy(destroy);

    public void SwitchToBehaviourClientRpc(int stateIndex) => currentBehaviourStateIndex = stateIndex;
}

public static class Landmine
{
    /// <summary>
    /// Only logs; the game's SpawnExplosion creates the explosion and damages whatever is in range.
    /// </summary>
    public static void SpawnExplosion(Vector3 position, bool effect, float killRange, float damageRange, int damage,
        float force, GameObject prefab, bool option) =>
        Debug.Log($"Explosion at {position}: kill range {killRange}, damage range {damageRange}, damage {damage}");
}
