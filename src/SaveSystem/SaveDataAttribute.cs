/*
 * Marker attribute, allowed only on fields, that flags them for saving.
 */
using UnityEngine;
using System;

namespace SaveSystem
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SaveDataAttribute : Attribute
    {
        public SaveDataAttribute()
        {

        }
    }
}
