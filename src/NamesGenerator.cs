/*
 * Builds name tables from four string arrays. Awake copies each array into a list and sorts it
 * with the default string comparison. Slot 0 of the boy and girl tables holds that gender's names.
 * Slots 1 and 2 hold the Syllable2 and Syllable3 lists, and these are the same list instances in
 * both tables. Every table slot is null until Awake runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class NamesGenerator : MonoBehaviour
{
    public string[] BoyNames;
    public string[] GirlNames;
    public string[] Syllable2;
    public string[] Syllable3;

    private List<string>[] _bNames = new List<string>[3];
    private List<string>[] _gNames = new List<string>[3];

    public List<string>[] BoyGenNames
    {
        get { return _bNames; }
    }

    public List<string>[] GirlGenNames
    {
        get { return _gNames; }
    }

    void Awake()
    {
        List<string> syllab2 = new List<string>();
        foreach (string syl in Syllable2)
        {
            syllab2.Add(syl);
        }

        syllab2.Sort();
        _bNames[1] = syllab2;
        _gNames[1] = syllab2;

        List<string> syllab3 = new List<string>();
        foreach (string syl in Syllable3)
        {
            syllab3.Add(syl);
        }

        syllab3.Sort();
        _bNames[2] = syllab3;
        _gNames[2] = syllab3;

        List<string> boys = new List<string>();
        foreach (string name in BoyNames)
        {
            boys.Add(name);
        }

        boys.Sort();
        _bNames[0] = boys;

        List<string> girls = new List<string>();
        foreach (string name in GirlNames)
        {
            girls.Add(name);
        }


        girls.Sort();
        _gNames[0] = girls;

    }


}
