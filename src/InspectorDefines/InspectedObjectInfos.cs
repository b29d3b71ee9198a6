/*
 * Holds everything needed to describe one inspected object: display text, its color and tribe
 * header, tooltip mode, item data, the source objects, how the panel is positioned and triggered,
 * and an icon and offset. Clear puts the fields it touches back to the same values as their
 * initializers, so one instance can be reused. GetHashCode folds a subset of those fields into one
 * number, so two infos differing only in omitted fields hash the same.
 */
using System;
using UnityEngine;
using A2m.Server;

namespace InspectorDefines
{
    public class InspectedObjectInfos
    {
        public string InspectedName = string.Empty;
        public Color InspectedNameColor = Color.white;
        public string Description = string.Empty;
        public TribeType HeaderFromTribe = TribeType.None;
        public bool IsPremiumInspect = false;
        public bool UseSimpleTooltip = false;
		public ItemDescription ItemDescription = null;

        public GameObject InspectedObject = null;
        public GameObject InformationObject = null;
        public IInspectable InfoInterface = null;

        public InspectedObjectType Type = InspectedObjectType.InGameObject;
        public InspectorSpecialEditionType specialEditionType;
        public PositioningStrategy Positioning = PositioningStrategy.MousePointer;
        public TriggeredTechnique Technique = TriggeredTechnique.MousePosition;
        public Texture InspectedIcon = null;
        public Vector2 Offset = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Resets to the initializer defaults. specialEditionType is not among the fields assigned
        /// here.
        /// </summary>
        public void Clear()
        {
            InspectedObject = null;
            Type = InspectedObjectType.InGameObject;
            Positioning = PositioningStrategy.MousePointer;
            Technique = TriggeredTechnique.MousePosition;
            InspectedIcon = null;
            InspectedName = string.Empty;
            Description = string.Empty;
            InspectedNameColor = Color.white;
            HeaderFromTribe = TribeType.None;
            IsPremiumInspect = false;
            UseSimpleTooltip = false;
			ItemDescription = null;
            InformationObject = null;
            InfoInterface = null;
            Offset = new Vector2(0.0f, 0.0f);
        }

        /// <summary>
        /// Multiply-and-add hash starting from 17 with factor 29, e.g. after Type the value is
        /// 17*29 + Type hash = 493 + Type hash. Null reference fields are skipped rather than
        /// adding zero. Name color, tribe header, the premium and simple-tooltip flags,
        /// InfoInterface and specialEditionType do not affect the result.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 29 + Type.GetHashCode();
            if (InspectedIcon != null)
            {
                hash = hash * 29 + InspectedIcon.GetHashCode();
            }
            if (InspectedName != null)
            {
                hash = hash * 29 + InspectedName.GetHashCode();
            }
            if (Description != null)
            {
                hash = hash * 29 + Description.GetHashCode();
            }
            if (ItemDescription != null)
            {
                hash = hash * 29 + ItemDescription.GetHashCode();
            }
            if (InspectedObject != null)
            {
                hash = hash * 29 + InspectedObject.GetHashCode();
            }

            if (InformationObject != null)
            {
                hash = hash * 29 + InformationObject.GetHashCode();
            }

            hash = hash * 29 + Positioning.GetHashCode();
            hash = hash * 29 + Technique.GetHashCode();
            hash = hash * 29 + Offset.GetHashCode();
            return hash;
        }
    }
}
