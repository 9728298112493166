/*
 * Each room owns a Cinemachine virtual camera, which only the current room keeps enabled. Rooms
 * join a static list on Start and leave it on destroy. When the player touches a room's trigger,
 * SetActive turns off every room's camera, enables its own and moves the player's respawn point to
 * where the player is.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;

public class Room : MonoBehaviour
{
    public bool currentRoom;
    public bool initial;

    [SerializeField]
    public GameObject virtualCamera;
    [SerializeField]
    public BoxCollider2D boxCollider;

    /// <summary>
    /// Static list shared by all rooms; each room leaves it when destroyed, as on a scene reload.
    /// </summary>
    private static List<Room> rooms = new List<Room>();

    private void Start()
    {        
        rooms.Add(this);
        virtualCamera.GetComponent<CinemachineVirtualCamera>().enabled = initial;
        currentRoom = initial;
    }

    private void OnDestroy()
    {
        rooms.Remove(this);
    }

    private static void DisableAllRooms()
    {
        foreach (Room room in rooms)
        {
            room.virtualCamera.GetComponent<CinemachineVirtualCamera>().enabled = false;
            room.currentRoom = false;
        }
    }

    public void SetActive(PlayerController player)
    {
        // Returning early keeps the respawn point from moving while the player stays inside the
        // same room.
        if (currentRoom) 
            return;

        DisableAllRooms();

        currentRoom = true;
        virtualCamera.GetComponent<CinemachineVirtualCamera>().enabled = true;
        player.ResetRespawn();
    }
}
