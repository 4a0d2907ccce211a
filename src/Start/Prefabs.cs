/*
 * Builds each prefab in code and registers it under a Resources-style path as a factory that makes
 * a new GameObject on every call. Each enemy gets its tag and layer, a Combat with 1 health, its
 * control class with a move speed, a sprite slider and a trigger sphere. Towers come in four
 * colours with six ranks each, and damage and range grow with rank. Bullets are bare named
 * objects, except Green, which holds a Laser particle system.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resources下的预制体, 如预制体文件所存
/// </summary>
public static class Prefabs
{
    public static void Register()
    {
        RegisterEnemy<EnemyControl>("Normal", 5f);
        RegisterEnemy<SpeedControl>("Speed", 10f);
        RegisterEnemy<FissionBigControl>("FissionBig", 4f);
        RegisterEnemy<FissionSmallControl>("FissionSmall", 6f);
        RegisterEnemy<BossControl>("Boss", 3f);
        // Ranks 0 to 5 for each of the four colours make 24 tower prefabs, for example
        // "Prefabs/Tower/Red3".
        for (int rank = 0; rank <= 5; rank++)
        {
            RegisterTower<RedTowerControl>("Red", rank, 40f, 15f, 1.5f);
            RegisterTower<TowerControl>("Yellow", rank, 50f, 15f, 0.5f);
            RegisterTower<GreenTowerControl>("Green", rank, 20f, 20f, 0.5f);
            RegisterTower<BlueTowerControl>("Blue", rank, 10f, 12f, 1f);
        }
        foreach (string bullet in new[] { "Red", "RedHit", "Yellow", "YellowHit", "Blue", "BlueHit" })
        {
            // Since C# 5 each foreach iteration has its own bullet variable, so every factory
            // names its object after its own bullet.
            Engine.RegisterPrefab("Prefabs/Bullet/" + bullet, () => new GameObject(bullet));
        }
        Engine.RegisterPrefab("Prefabs/Bullet/Green", () =>
        {
            GameObject green = new GameObject("Green");
            Scenes.Make<ParticleSystem>("Laser", green.transform);
            return green;
        });
        Engine.RegisterPrefab("Prefabs/Tower/Synth", () => new GameObject("Synth"));
        Engine.RegisterPrefab("Prefabs/Tower/AttackRange", () => new GameObject("AttackRange"));
        for (int i = 0; i < 4; i++)
        {
            // name is declared inside the loop so each lambda captures its own copy. Capturing i
            // would give every factory the final value 4, since a for variable is shared across
            // iterations.
            string name = "FirstGameCanves" + i;
            Engine.RegisterPrefab("Prefabs/FirstGame/" + name, () =>
            {
                GameObject guidance = new GameObject(name);
                Scenes.Make<Image>("ClickTips", guidance.transform);
                return guidance;
            });
        }
    }

    private static void RegisterEnemy<T>(string name, float moveSpeed) where T : EnemyControl
    {
        Engine.RegisterPrefab("Prefabs/Enemy/" + name, () =>
        {
            GameObject enemy = new GameObject(name);
            enemy.tag = "Enemy";
            enemy.layer = LayerMask.NameToLayer("Enemy");
            Scenes.Make<SpriteRenderer>("Sprite", enemy.transform);
            Combat combat = enemy.AddComponent<Combat>();
            combat.health = 1;
            combat.origiHealth = 1;
            enemy.AddComponent<T>().oriMoveSpeed = moveSpeed;
            // The slider's front is the transform of a child named "front" created under the
            // enemy.
            enemy.AddComponent<SpriteSlider>().front = Scenes.Make("front", enemy.transform).transform;
            SphereCollider sphere = enemy.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 1f;
            return enemy;
        });
    }

    private static void RegisterTower<T>(string type, int rank, float damage, float attackRange, float attackSpeed) where T : TowerControl
    {
        string name = type + rank;
        Engine.RegisterPrefab("Prefabs/Tower/" + name, () =>
        {
            GameObject tower = new GameObject(name);
            tower.tag = "Tower";
            tower.layer = LayerMask.NameToLayer("Tower");
            // Sprite paths combine colour, part and rank, for example "Sprite/Tower/GreenBase2"
            // and "Sprite/Tower/GreenHead2".
            tower.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprite/Tower/" + type + "Base" + rank);
            Transform head = Scenes.Make("Head", tower.transform).transform;
            Scenes.Make<SpriteRenderer>("HeadSprite", head).sprite = Resources.Load<Sprite>("Sprite/Tower/" + type + "Head" + rank);
            // FirePosition sits 2 units above the head in the head's local space, so it turns with
            // the head.
            Scenes.Make("FirePosition", head, 0f, 2f);
            tower.AddComponent<Combat>().attackSpeed = attackSpeed;
            tower.AddComponent<SphereCollider>().isTrigger = true;
            T control = tower.AddComponent<T>();
            // Example for Red at rank 3: damage is 40 * 4 = 160 and attack range is 15 + 2 * 3 =
            // 21. At rank 0 the base values stand.
            control.damage = damage * (rank + 1);
            control.attackRange = attackRange + 2f * rank;
            return tower;
        });
    }
}
