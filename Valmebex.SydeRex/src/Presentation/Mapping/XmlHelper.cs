/*
 * Writes values as named child elements of an XmlElement and reads them back, with one XmlDocument
 * creating all the nodes. Each typed SaveItem turns its value into text and passes it to the
 * string SaveItem, which builds the element. Each getter reads text through GetItem and
 * GetElement, which find the first direct child element with the name, and then parses it. Both
 * sides share the text formats: points as "x,y", point lists as repeated "x,y|", sizes as "w,h",
 * and dates as day/month/year hours:minutes:seconds. A missing element gives each getter's default
 * instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Xml;


namespace Valmebex.SydeRex.Presentation.Mapping
{ 
public class XmlHelper {
		/// <summary>
		/// select this document 
		/// </summary>
        private XmlDocument m_Doc = new XmlDocument();

	    public XmlHelper(XmlDocument Doc)
		{
			if (Doc != null)
			{
				m_Doc = Doc;
			}
		}

		/// <summary>
		/// save a item in cdata format
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveCData(XmlElement e, string name, string _value)
		{
			if (m_Doc == null)
			{
                 return;   
			}
			// The CDATA section holds the text without escaping; GetCDataString reads it back only
			// when it is the element's first child.
			XmlCDataSection cData = m_Doc.CreateCDataSection(_value);
			XmlElement element = m_Doc.CreateElement(name);
			element.AppendChild(cData);

			e.AppendChild(element);
		}

		/// <summary>
		/// 保存坐标
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, Point _value)
		{
            // The coordinates are formatted with the invariant culture, which GetItemPoint reads
            // them back with, so fractions keep '.' and never add a comma.
            string s = string.Format(CultureInfo.InvariantCulture, "{0},{1}", _value.X, _value.Y);
			SaveItem(e, name, s);
		}

        // Saves a set of coordinates 
        public void SaveItem(XmlElement e, string name, Point[] points)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (Point p in points)
            {
                // Every point ends with '|', so two points give "1,2|3,4|".
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1}|", p.X, p.Y));
            }
            SaveItem(e, name, builder.ToString());
        }
		/// <summary>
		/// 保存整数值
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, int _value)
		{
			SaveItem(e, name, _value.ToString());
		}
		/// <summary>
		/// 保存浮点数值
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, double _value)
		{
            // The invariant culture keeps '.' as the decimal mark, which matches the invariant
            // parse in GetItemDouble.
            SaveItem(e, name, _value.ToString(CultureInfo.InvariantCulture.NumberFormat));
		}
        /// <summary>
        /// 保存浮点数值
        /// </summary>
        /// <param name="e"></param>
        /// <param name="name"></param>
        /// <param name="_value"></param>
        public void SaveItem(XmlElement e, string name, float _value)
        {
            SaveItem(e, name, _value.ToString(CultureInfo.InvariantCulture.NumberFormat));
        }

		/// <summary>
		/// save boolean
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, bool _value)
		{
			// Writes "True" or "False", which bool.Parse in GetItemBool accepts.
			SaveItem(e, name, _value.ToString());
		}

		/// <summary>
		/// save date 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, DateTime _value)
		{
			SaveItem(e, name, GetDate(_value));
		}
		/// <summary>
		/// save string
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		public void SaveItem(XmlElement e, string name, string _value)
		{
            // The value is assigned as InnerXml, so it is parsed as markup; '&', '<' and '>' are
            // escaped first so that they are stored as text.
            _value = _value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");    // XML &amp; encoding
			XmlNode element = m_Doc.CreateNode(XmlNodeType.Element, name, null);
			element.InnerXml = _value;
			e.AppendChild(element);

		}

        /// <summary>
        /// save Size
        /// </summary>
        /// <param name="e"></param>
        /// <param name="name"></param>
        /// <param name="_value"></param>
        public void SaveItem(XmlElement e, string name, System.Windows.Size _value)
        {
            // Width and height use the invariant culture, and GetItemSize reads them back with it
            // after trimming each part.
            SaveItem(e,name, string.Format("{0},{1}",_value.Width.ToString(CultureInfo.InvariantCulture), _value.Height.ToString(CultureInfo.InvariantCulture)));
        }

		/// <summary>
		/// 获取CDATA字符串
		/// </summary>
		/// <param name="e">父结点</param>
		/// <param name="name"></param>
		/// <returns></returns>
		public string GetCDataString(XmlElement e, string name)
		{
            if (m_Doc == null)
            {
                return "";
            }

			XmlElement eChild = GetElement(e, name);
			if (eChild != null && eChild.ChildNodes.Count > 0 && eChild.ChildNodes[0] is XmlCDataSection)
			{
				return (eChild.ChildNodes[0] as XmlCDataSection).Data;
			}

			return "";
		}

		/// <summary>
		/// 获取浮点数值
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public double GetItemDouble(XmlElement e, string name)
		{
			// If the element is missing, the "-1" default stays and the result is -1. An empty
			// element also gives -1, and text that is not a number throws from double.Parse.
			string _value = "-1";
			GetItem(e, name, ref _value);

			if (_value.Length > 0)
			{
				return double.Parse(_value, CultureInfo.InvariantCulture.NumberFormat);
			}
			return -1;
		}
        /// <summary>
        /// 获取浮点数值
        /// </summary>
        /// <param name="e"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public float GetItemFloat(XmlElement e, string name)
        {
            string _value = "-1";
            GetItem(e, name, ref _value);

            if (_value.Length > 0)
            {
                return float.Parse(_value, CultureInfo.InvariantCulture.NumberFormat);
            }
            return -1;
        }


		/// <summary>
		/// get a integer value 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public int GetItemInt(XmlElement e, string name)
		{
			string _value = "-1";
			GetItem(e, name, ref _value);
			
			if (_value.Length > 0)
			{
				// int.Parse uses the current culture and throws on text that is not an integer.
				return int.Parse(_value);
			}
			return -1;
		}

		/// <summary>
		/// get a date time value
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public DateTime GetItemDateTime(XmlElement e, string name)
		{
			string _value = "";
			GetItem(e, name, ref _value);
			if (_value.Length > 0)
			{
				return GetDate(_value);
			}
			// A missing or empty element gives the current time, not a fixed value.
			return DateTime.Now;
		}

		/// <summary>
		/// convert string to date 
		/// </summary>
		/// <param name="strDate"></param>
		/// <returns></returns>
		private DateTime GetDate(string strDate)
		{
			// Expects one space between date and time, then day, month and year separated by '/',
			// and hours, minutes and seconds separated by ':'. Any other shape throws from the
			// array indexing or from int.Parse.
			string[] strs_ = strDate.Split(' ');
			string[] dates_ = strs_[0].Split('/');
			string[] times_ = strs_[1].Split(':');

            DateTime dt_ = new DateTime(int.Parse(dates_[2]),
                int.Parse(dates_[1]), int.Parse(dates_[0]), int.Parse(times_[0]),
                int.Parse(times_[1]), int.Parse(times_[2]),0);
			return dt_;
		}

		/// <summary>
		/// data time convert to string
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		private string GetDate(DateTime dt)
		{
            // Writes the day first and uses a 24-hour clock, the order that the string overload
            // reads back; the invariant culture keeps the '/' and ':' separators it splits on.
            return dt.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 获取布尔值
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool GetItemBool(XmlElement e, string name)
		{
			string _value = "";
			GetItem(e, name, ref _value);

			// A missing element gives false. Any text other than true or false, in any letter
			// case, makes bool.Parse throw.
			return _value.Length > 0 && bool.Parse(_value);
        }

        /// <summary>
        /// 获取SIZE
        /// </summary>
        /// <param name="e"></param>
        /// <param name="name"></param>
        /// <param name="default_">反序列化默认值</param>
        /// <returns></returns>
        public Size GetItemSize(XmlElement e, string name, Size default_)
        {
            string _value = "";
            GetItem(e, name, ref _value); // get the size
            if (_value.Length > 0)
            {
                string[] size = _value.Split(',');
                // Fewer than two comma parts returns default_, and parts after the second are
                // ignored.
                if (size.Length > 1) // make sure the value is split correctly
                {
                    return new Size(double.Parse(size[0].Trim(), CultureInfo.InvariantCulture), double.Parse(size[1].Trim(), CultureInfo.InvariantCulture));
                }
            }
            return default_;
        }

		/// <summary>
		/// 获取点值
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public Point GetItemPoint(XmlElement e, string name)
		{
			string _value = "";
			GetItem(e, name, ref _value);

			if (_value.Length > 0)
			{
				string[] values = _value.Split(',');
				if (values.Length >= 2)
				{
					Point p = new Point(double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[1], CultureInfo.InvariantCulture));
					return p;
				}
			}
			// (-1, -1) marks a missing value or one with fewer than two comma parts.
			return new Point(-1, -1);
		}


        /// <summary>
        /// 获取点坐标的集合
        /// </summary>
        /// <param name="e"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public IEnumerable<Point> GetItemPoints(XmlElement e, string name)
        {
            string _value_ = GetItemString(e, name);

            if (_value_.Length == 0)
            {
                return (new Point[] { });
            }
            else
            {
                // A parse error in any piece discards the whole list and returns an empty array,
                // even if earlier points parsed.
                try
                {
                    string[] values_ = _value_.Split('|');
                    List<Point> _p_ = new List<Point>();

                    foreach (string _point_ in values_)
                    {
                        string[] _value_str_ = _point_.Split(',');
                        // Pieces without exactly two parts are skipped, such as the empty piece
                        // after the final '|'.
                        if (_value_str_.Length == 2)
                        {
                            Point p = new Point(double.Parse(_value_str_[0], CultureInfo.InvariantCulture), double.Parse(_value_str_[1], CultureInfo.InvariantCulture));
                            _p_.Add(p);
                        }
                    }
                    return _p_;
                }
                catch
                {
                }
            }
            return (new Point[] { });
        }
		/// <summary>
		/// 获取一个string类型
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public string GetItemString(XmlElement e, string name)
		{
			string _value = "";
			GetItem(e, name, ref _value);
			return _value;
		}

		/// <summary>
		/// load a structor item
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <param name="_value"></param>
		private void GetItem(XmlElement e, string name, ref string _value)
		{
			// A null parent leaves _value untouched, so each caller's starting value becomes its
			// default, and GetElement's document-level search is never reached from here.
			if (e == null)
			{
				return;
			}
			XmlElement element = GetElement(e, name);
			if (element != null)
			{
				_value = element.InnerText;
			}
		}

		/// <summary>
		/// add a element  inner node
		/// </summary>
		/// <param name="elAdd"></param>
		/// <param name="name"></param>
		/// <returns></returns>
        public XmlElement AddElement(XmlElement elAdd, string name)
		{
			XmlElement el = m_Doc.CreateElement(name);
			// With no parent, the element becomes a top-level node of the document. An XmlDocument
			// allows only one root element, so a second such call throws.
			if (elAdd == null)
			{
				m_Doc.AppendChild(el);
			}
			else
			{
				elAdd.AppendChild(el);
			}
			return el;
		}

		/// <summary>
		/// select element on path
		/// </summary>
		/// <param name="e"></param>
		/// <param name="name"></param>
		/// <returns></returns>
        public XmlElement GetElement(XmlElement e, string name)
		{
			Type type = typeof(XmlElement);
			// A null parent searches the document's own top-level nodes, which is how a root made
			// by AddElement(null, ...) is found.
			if (e == null)
			{
				foreach (XmlNode node in m_Doc.ChildNodes)
				{
                    // The exact type test matches only plain XmlElement nodes, and only direct
                    // children are searched. The first child with the name wins, so later children
                    // with the same name are never read.
                    if (node.GetType() == type && node.Name == name)
					{
                        return (node as XmlElement);
					}
				}
                return (null);
			}
            foreach (XmlNode node in e.ChildNodes)
			{
                if (node.GetType() == type && node.Name == name)
				{
                    return (node as XmlElement);
				}
			}
            return (null);
		}

    }
}
