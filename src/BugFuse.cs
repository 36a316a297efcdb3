/*
 * Turns each server-side HoarderBugAI into a time bomb that cannot be killed by ordinary damage.
 * The Update postfix attaches a BugFuse, keeps HP high, and arms the fuse once the bug reaches
 * behaviour state 2. The armed fuse counts up in its own Update, beeps faster and faster, and
 * after seven seconds spawns an explosion and sends the kill RPC. Prefix patches stop the bug from
 * biting players, and on the server KillEnemy runs only after Explode has set Exploded.
 */
using System;
using UnityEngine;
using Unity.Netcode;
using HarmonyLib;

namespace CalviDex
{
    [HarmonyPatch(typeof(HoarderBugAI), "Update")]
    public static class BugUpdatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(HoarderBugAI __instance)
        {
            if (!__instance.IsServer || __instance.isEnemyDead) return;

            // The fuse is added on the first server frame, and Bug is assigned only here, so a
            // BugFuse added any other way stays idle.
            BugFuse fuse = __instance.GetComponent<BugFuse>();
            if (fuse == null)
            {
                fuse = __instance.gameObject.AddComponent<BugFuse>();
                fuse.Bug = __instance;
            }

            // Keep the bug effectively unkillable by ordinary damage.
            __instance.enemyHP = 10000;

            // Arm returns early once armed, so calling it every frame while in state 2 starts the
            // countdown only once.
            if (__instance.currentBehaviourStateIndex == 2)
                fuse.Arm();

            // Once armed, keep it angry and in behaviour state 2.
            if (fuse.Armed)
            {
                __instance.angryTimer = 30f;
                // The RPC is sent only when the state has drifted, not every frame.
                if (__instance.currentBehaviourStateIndex != 2)
                    __instance.SwitchToBehaviourClientRpc(2);
            }
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), "HitEnemy")]
    public static class BugDamagePatch
    {
        [HarmonyPrefix]
        private static void Prefix(HoarderBugAI __instance)
        {
            // Resetting HP before the original HitEnemy applies damage keeps any single hit from
            // reaching zero.
            if (__instance.IsServer && !__instance.isEnemyDead)
                __instance.enemyHP = 10000;
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), "OnCollideWithPlayer")]
    public static class BugBitePatch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            // Returning false skips the original method, so contact with a player does nothing.
            return false;
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), "HitPlayerServerRpc")]
    public static class BugAttackRpcPatch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), nameof(HoarderBugAI.KillEnemy))]
    public static class BugDeathPatch
    {
        /// <summary>
        /// On the server, only the fuse's explosion is allowed to kill the Hoarding Bug.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix(HoarderBugAI __instance)
        {
            // Clients run the original KillEnemy unchanged; the fuse check applies only on the
            // server.
            if (!__instance.IsServer) return true;

            BugFuse fuse = __instance.GetComponent<BugFuse>();
            return fuse != null && fuse.Exploded;
        }
    }

    public class BugFuse : MonoBehaviour
    {
        public HoarderBugAI Bug;
        public bool Exploded;

        private bool armed;
        private float elapsed;
        private float nextBeep;
        private AudioClip beepClip;

        private const float FuseTime = 7f;

        /// <summary>
        /// Stays false after the explosion, even before armed is cleared.
        /// </summary>
        public bool Armed => armed && !Exploded;

        public void Arm()
        {
            // A fuse cannot be re-armed or restarted once it has exploded.
            if (armed || Exploded) return;
            armed = true;
            elapsed = 0f;
            nextBeep = 0f;
            beepClip = FindBeep();
            Debug.Log("[TickingBugs] Hoarding Bug armed!");
        }

        private void Update()
        {
            // Every bug's fuse ticks, but the countdown only advances on the server for a live,
            // armed bug.
            if (!armed || Exploded || Bug == null) return;
            if (!Bug.IsServer || Bug.isEnemyDead) return;

            elapsed += Time.deltaTime;
            Bug.angryTimer = 30f;

            float t = Mathf.Clamp01(elapsed / FuseTime);

            if (elapsed >= nextBeep)
            {
                PlayBeep();
                // With t squared, intervals shrink late: at 3.5 s, t is 0.5, so the interval is
                // 1.1 − 0.25 × 1.01 ≈ 0.85 s; at 7 s it reaches 0.09 s.
                float interval = Mathf.Lerp(1.1f, 0.09f, t * t);
                nextBeep = elapsed + interval;
            }

            if (elapsed >= FuseTime)
                Explode();
        }

        private void PlayBeep()
        {
            if (beepClip == null) return;
            // Falls back to the voice source if there is no SFX source; if neither exists, the
            // beep is silent.
            AudioSource src = Bug.creatureSFX;
            if (src == null) src = Bug.creatureVoice;
            if (src != null) src.PlayOneShot(beepClip, 1f);
        }

        private static AudioClip FindBeep()
        {
            // Prefer the landmine's beep clip if it is loaded.
            AudioClip[] all = Resources.FindObjectsOfTypeAll<AudioClip>();
            // Returns the first loaded clip whose name contains the text, ignoring case.
            foreach (AudioClip c in all)
                if (c != null && c.name.IndexOf("MineBeep", StringComparison.OrdinalIgnoreCase) >= 0)
                    return c;

            // Otherwise synthesize a short 880 Hz tone with a fade-out tail.
            const int rate = 24000;
            // 3600 samples at 24000 Hz give a 0.15 s beep.
            const int n = 3600;
            AudioClip clip = AudioClip.Create("TickingBugFallbackBeep", n, 1, rate, false);
            float[] data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / rate;
                // The gain stays at 1 until the last 500 samples, about 21 ms, then falls linearly
                // toward zero.
                float env = Mathf.Min(1f, (n - i) / 500f);
                data[i] = (float)Math.Sin(2 * Math.PI * 880 * t) * 0.25f * env;
            }
            clip.SetData(data, 0);
            return clip;
        }

        private void Explode()
        {
            if (Exploded || Bug == null) return;
            // Set before the kill RPC so BugDeathPatch lets the death through.
            Exploded = true;

            Vector3 center = Bug.transform.position + Vector3.up * 0.5f;
            Debug.Log("[TickingBugs] BOOM!");

            Landmine.SpawnExplosion(center, true, 5.7f, 6f, 50, 0f, null, false);

            Bug.KillEnemyClientRpc(false);
            armed = false;
        }
    }
}
