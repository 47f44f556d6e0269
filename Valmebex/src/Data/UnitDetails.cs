/*
 * An attribute that attaches an abbreviation to a field, at most once per field and not inherited.
 */
using System;

namespace Valmebex.Data
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    sealed class UnitDetails : Attribute
    {
        private readonly string m_Abbreviation = null;

        public UnitDetails(string abbreviation)
        {
            this.m_Abbreviation = abbreviation;
        }

        public string Abbreviation { get { return m_Abbreviation; } }
    }
}
