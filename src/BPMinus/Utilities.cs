/*
 * Loads an XML schema embedded in the assembly that calls LoadSchemaFromResource, passing a
 * handler that does nothing, so schema validation messages are ignored.
 */
using System.Reflection;
using System.IO;
using System.Xml.Schema;

namespace BPMinus
{
	public static class Utilities
	{
		#region Static Members

		static ValidationEventHandler voidValidationHandler = ( _, __ ) => { };

		#endregion

		public static XmlSchema LoadSchemaFromResource( string schemaName )
		{
			using( Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream( schemaName ) )
			{
				return XmlSchema.Read( stream, voidValidationHandler );
			}
		}
	}
}
