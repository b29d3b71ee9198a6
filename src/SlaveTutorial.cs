/*
 * Empty TutorialElement subclass that only adds a component menu entry.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters;

[AddComponentMenu("Characters/Controllers/SlaveTutorial")]
public class SlaveTutorial : TutorialElement
{
}
