using SYMETRO.Entities;

namespace SYMETRO.Processes
{
	/// <summary>
	/// Process for edit rich text template detail.
	/// </summary>
	[ThirdPartyPublication(ThirdPartyPublicationAttribute.enumType.ALL)]
	public sealed class EditCLPRichTextTemplate : AbstractProcess
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public EditCLPRichTextTemplate(CLPRichTextTemplate richTextTemplate, CLPRichTextTemplates richTextTemplates) :
			base()
		{
			// Caches are filled before the template is used.
			CLPCache.Populate();
			this.richTextTemplate = richTextTemplate;
			this.richTextTemplates = richTextTemplates;

			// check system flag and lock the content to system values
			if (this.richTextTemplate.System)
			{
				this.richTextTemplate.NameAttribute.ReadOnly = true;
				this.richTextTemplate.TemplateAttribute.ReadOnly = true;
			}
		}

		#region Public properties
		/// <summary>
		/// RichTextTemplate being edited
		/// </summary>
		public  CLPRichTextTemplate RichTextTemplate 
		{
			get
			{
				return richTextTemplate;
			}
		}
		public CLPRichTextTemplates RichTextTemplates
		{
			get 
			{ 
				return richTextTemplates; 
			}
		}
		#endregion

		#region Procedure methods

		/// <summary>
		/// True, if current richTextTemplate information is valid.
		/// </summary>
		/// <returns>True, if current richTextTemplate information is valid.</returns>
		public bool Valid()
		{
			return ((richTextTemplate != null) && (richTextTemplate.Valid()));
		}
		/// <summary>
		/// True, if richTextTemplate information has been modified.
		/// </summary>
		/// <returns>True, if richTextTemplate information has been modified.</returns>
		public bool Changed()
		{
			// A null template counts as unchanged rather than throwing.
			return ((richTextTemplate != null) && (richTextTemplate.Changed()));
		}
		#endregion
		
		#region Private fields

		private CLPRichTextTemplate    richTextTemplate;
		private CLPRichTextTemplates    richTextTemplates;
		#endregion
	}
}
