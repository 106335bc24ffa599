/*
 * Serializable pair of an attribute type and a formula string, both set through the Unity
 * inspector and exposed only through read-only properties.
 */
using System;
using Assets.Abilities;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Serializable]
    public class FormulaData
    {
        [SerializeField]
        private SimpleAttributeType _attribute;
        [SerializeField]
        private string _formula = "{BASE}+{BASE}*({LEVEL}-1)*0.05";

        public SimpleAttributeType Attribute
        {
            get
            {
                return _attribute;
            }
        }

        public string Formula
        {
            get
            {
                return _formula;
            }
        }
    }
}
