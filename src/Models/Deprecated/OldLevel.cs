/*
 * Holds a legacy level as a grid size and a flat list of OldButton entries. It is marked for XML
 * (root element Level), DataContract and Unity serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Assets.Scripts.Core.Extension;
using UnityEngine;

namespace Assets.Scripts.Models.Deprecated
{
    [Serializable]
    [XmlRoot(ElementName = "Level")]
    [DataContract]
    public sealed class OldLevel
    {
        [XmlElement]
        [DataMember]
        [SerializeField]
        public int NumRows;

        [XmlElement]
        [DataMember]
        [SerializeField]
        public int NumCols;

        [XmlElement]
        [DataMember]
        [SerializeField]
        public List<OldButton> Button;

        /// <summary>
        /// Delegates to the ToJson extension, so printing a level shows that output.
        /// </summary>
        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
