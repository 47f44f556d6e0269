/*
 * Wraps a DataTypeEnum value with localised descriptions, value-based equality and implicit
 * conversions in both directions. Descriptions come from the Language resources under the key
 * "sDatatype_" plus the enum name, and TryParse and Parse map a description back to its value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Valmebex.Data
{
	public class DataType
	{
		DataTypeEnum m_DataTypeEnum = DataTypeEnum.Unknown;

		//	constructors
		public DataType(DataTypeEnum value)
		{
			m_DataTypeEnum = value;
		}
		public DataType() : this(DataTypeEnum.Unknown) { }

		//	properties
		public DataTypeEnum Value
		{
			get { return m_DataTypeEnum; }
			set { m_DataTypeEnum = value; }
		}
		public String Description { get { return GetDescription(Value); } }

		//	Implementation
		#region Static
		static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("PrimeWorks.CommonData.Language", System.Reflection.Assembly.GetExecutingAssembly());
		#endregion

		private static String GetDescription(DataTypeEnum value)
		{
			return GetDescription(value, System.Globalization.CultureInfo.CurrentUICulture);
		}
		private static String GetDescription(DataTypeEnum value, System.Globalization.CultureInfo culture)
		{
			String description = Language.ResourceManager.GetString(String.Format("sDatatype_{0}", value.ToString()), culture);
			if (String.IsNullOrEmpty(description))
			{
				// When no resource text exists, the name is shown uppercased in angle brackets, so
				// Unknown becomes "<UNKNOWN>".
				return "<" + value.ToString().ToUpper() + ">";
			}
			else return description;
		}

		//	implicit conversion operators
		public static implicit operator DataTypeEnum(DataType value)
		{
			return value.m_DataTypeEnum;
		}
		public static implicit operator DataType(DataTypeEnum value)
		{
			return new DataType(value);
		}

		//	overrides
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// Two instances are equal when their enum values match. Any other type falls back to
			// reference equality, so a boxed DataTypeEnum is never equal.
			if (obj is DataType)
				return this.Value == (obj as DataType).Value;

			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}
		public override string ToString()
		{
			return this.Description;
		}
		public String ToString(CultureInfo culture)
		{
			return GetDescription(Value, culture);
		}

		//	parsing methods
		public static bool TryParse(String text, out DataType result)
		{
			result = null;

			// Returns the first enum value whose invariant or current UI culture description
			// matches the text exactly and case-sensitively. Because missing resources yield the
			// bracketed name, "<UNKNOWN>" parses to Unknown in that case.
			foreach (DataTypeEnum value in Enum.GetValues(typeof(DataTypeEnum)))
			{
				if (text == GetDescription(value, CultureInfo.InvariantCulture)
				 || text == GetDescription(value, CultureInfo.CurrentUICulture))
				{
					result = new DataType(value);
					return true;
				}
			}

			return false;
		}
		public static DataType Parse(String text)
		{
			DataType result;
			if (!TryParse(text, out result))
				throw new FormatException("Unrecognised data type string.");

			return result;
		}

	}
}
