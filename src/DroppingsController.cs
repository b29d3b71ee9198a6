/*
 * Launches projectiles from this object's position for AILaunchItem sync events and hands
 * ProjectileHit events to the matching projectile. The projectile prefab is fetched by asset
 * bundle download at start. Each launched projectile is tracked by its ID until its hit event
 * arrives. Update calls ProcessSyncEvents every frame, and events reach the override below.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Hazards/DroppingsController")]
public class DroppingsController : EventController
{
    [MQConstant] public string OnProjectileDestroyedPrefabCreation;
    [MQConstant] public string ProjectilePrefab;
    [MQ] public float DropRate;

    /// <summary>
    /// Projectiles keyed by their event ID. An entry lasts from launch until the hit event with
    /// that ID arrives.
    /// </summary>
    Dictionary<int, GameObject> _projectiles = new Dictionary<int, GameObject>();
    GameObject _projectilePrefab;

    public override void Start()
    {
        if (!string.IsNullOrEmpty(ProjectilePrefab)) {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, null, ProjectilePrefab, false);
        }
    }

    private void OnProjectileDownloaded(string name, object data)
    {
        // Until this callback runs the prefab is null, and any launch passes that null to
        // LaunchHelper.
        _projectilePrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
    }

    protected void Update()
    {
        ProcessSyncEvents();
    }

    protected override void ProcessSyncEvent(SyncEvent receivedEvent)
    {
        switch (receivedEvent.Type) {
            case SyncEvent.EventType.AILaunchItem:
                AILaunchItem_SyncEvent projectileEvent = new AILaunchItem_SyncEvent(receivedEvent);
                GameObject projectile = ProjectileController.LaunchHelper(projectileEvent, transform.position.z, _projectilePrefab, null);

                if (projectile != null) {
                    // Dictionary.Add throws if the ID is already tracked, for example when a
                    // second launch reuses an ID whose hit has not arrived.
                    _projectiles.Add(projectileEvent.ProjectileId, projectile);
                }

                break;
            case SyncEvent.EventType.ProjectileHit:
                ProjectileHit_SyncEvent projectileHit = new ProjectileHit_SyncEvent(receivedEvent);

                // Hits for unknown IDs are ignored. Known IDs are removed even when the object has
                // no ProjectileController.
                if (_projectiles.ContainsKey(projectileHit.ProjectileId)) {
                    GameObject projectileToHit = _projectiles[projectileHit.ProjectileId];
                    ProjectileController projHitController = projectileToHit.GetComponent<ProjectileController>();
                    if (projHitController != null) {
                        projHitController.ProjectileHit(projectileHit);
                    }

                    _projectiles.Remove(projectileHit.ProjectileId);
                }

                break;
        }
    }
}
