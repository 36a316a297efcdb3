// The host's part: loads the plug-in as the loader would and runs a bug's frames as the game would.
using System;
using CalviDex;
using UnityEngine;

new GameObject("BepInEx").AddComponent<Plugin>();

HoarderBugAI bug = new GameObject("Hoarding Bug").AddComponent<HoarderBugAI>();
bug.IsServer = true;
bug.creatureSFX = bug.gameObject.AddComponent<AudioSource>();
bug.transform.position = new Vector3(12, 0, -4);

Time.deltaTime = 1 / 60f;
for (int frame = 1; frame <= 600 && !bug.isEnemyDead; frame++)
{
    if (frame % 60 == 0) Console.WriteLine($"-- {frame / 60} s");
    // After a second a player takes its item, and the bug turns aggressive.
    if (frame == 60) bug.currentBehaviourStateIndex = 2;
    if (frame == 90)
    {
        bug.HitEnemy(5);
        bug.OnCollideWithPlayer();
        Console.WriteLine($"Hit and touched a player: HP {bug.enemyHP}, dead: {bug.isEnemyDead}");
    }
    bug.gameObject.SendMessage("Update");
}
