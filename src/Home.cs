/*
 * Stores a home's rooms, address, name and owner; the constructor sets name and owner only.
 */
using UnityEngine;

public class Home : MonoBehaviour {

    public HouseRoom[] roomList;
    public int Address;
    public string houseName;
    public string houseOwner;

    public Home(string name, string owner)
    {
        houseName = name;
        houseOwner = owner;
    }


}
