/*
 * Object model that XmlSerializer turns into an autocomplete XML document. A NotepadPlus root
 * holds an AutoComplete element, which holds an Environment element and any number of KeyWord
 * elements. Each KeyWord holds Overload elements, and each Overload holds Param elements. The
 * classes are plain holders of fields, and their attributes decide whether a member is written as
 * an XML attribute or a child element. Arrays marked with XmlElement are written as repeated
 * sibling elements with no wrapper, and the lowercase property names are used verbatim as
 * attribute names.
 */
using System;
using System.Xml;

namespace ScriptNRunLib.MiniTerm.NotepadPlus
{
	/// <summary>
	/// Root element in the empty namespace; the class name is used as the element name.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlus
	{
		private NotepadPlusAutoComplete autoCompleteField;

		public NotepadPlusAutoComplete AutoComplete
		{
			get
			{
				return this.autoCompleteField;
			}
			set
			{
				this.autoCompleteField = value;
			}
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlusAutoComplete
	{
		private NotepadPlusAutoCompleteEnvironment environmentField;

		private NotepadPlusAutoCompleteKeyWord[] keyWordField;

		public NotepadPlusAutoCompleteEnvironment Environment
		{
			get
			{
				return this.environmentField;
			}
			set
			{
				this.environmentField = value;
			}
		}

		/// <summary>
		/// Each keyword is written as its own KeyWord element directly under AutoComplete; a null
		/// array writes none.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("KeyWord")]
		public NotepadPlusAutoCompleteKeyWord[] KeyWord
		{
			get
			{
				return this.keyWordField;
			}
			set
			{
				this.keyWordField = value;
			}
		}
	}

	/// <summary>
	/// Written as attributes only; Tools sets ignoreCase to "yes" and startFunc to "?".
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlusAutoCompleteEnvironment
	{
		private string ignoreCaseField;

		private string startFuncField;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ignoreCase
		{
			get
			{
				return this.ignoreCaseField;
			}
			set
			{
				this.ignoreCaseField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string startFunc
		{
			get
			{
				return this.startFuncField;
			}
			set
			{
				this.startFuncField = value;
			}
		}
	}

	/// <summary>
	/// One autocomplete entry. The name and func values become attributes, and each overload
	/// becomes a nested Overload element.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlusAutoCompleteKeyWord
	{
		private NotepadPlusAutoCompleteKeyWordOverload[] overloadField;

		private string nameField;

		private string funcField;

		[System.Xml.Serialization.XmlElementAttribute("Overload")]
		public NotepadPlusAutoCompleteKeyWordOverload[] Overload
		{
			get
			{
				return this.overloadField;
			}
			set
			{
				this.overloadField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string func
		{
			get
			{
				return this.funcField;
			}
			set
			{
				this.funcField = value;
			}
		}
	}

	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlusAutoCompleteKeyWordOverload
	{
		private NotepadPlusAutoCompleteKeyWordOverloadParam[] paramField;

		/// <summary>
		/// retVal and descr default to empty strings, so they are written as empty attributes when
		/// unset, whereas XmlSerializer omits a null string attribute.
		/// </summary>
		private string retValField = "";

		private string descrField = "";

		/// <summary>
		/// Parameters appear as repeated Param elements inside the overload, in array order.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Param")]
		public NotepadPlusAutoCompleteKeyWordOverloadParam[] Param
		{
			get
			{
				return this.paramField;
			}
			set
			{
				this.paramField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string retVal
		{
			get
			{
				return this.retValField;
			}
			set
			{
				this.retValField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string descr
		{
			get
			{
				return this.descrField;
			}
			set
			{
				this.descrField = value;
			}
		}
	}

	/// <summary>
	/// Holds just the parameter name, written as the name attribute.
	/// </summary>
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class NotepadPlusAutoCompleteKeyWordOverloadParam
	{
		private string nameField;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
	}
}
