/*
 * Holds one release's version, date, test flag and its lists of new features, changes and fixes,
 * and builds a release from XML. ReadXMLElement takes the three values from attributes of the
 * element the reader lands on. It then walks the following nodes and puts the text of each
 * NewFeature, Change and Fix element into the matching list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BPMinus
{
	public class Release
	{
		public string Version{ get; protected set; }
		public DateTime ReleaseDate { get; protected set; }
		public bool IsTestVersion { get; protected set; }

		/// <summary>
		/// The lists are handed out directly rather than copied, so callers, ReadXMLElement
		/// included, fill them in place.
		/// </summary>
		public List<string> Features
		{
			get{ return features; }
		}
		public List<string> Changes
		{
			get{ return changes; }
		}
		public List<string> Fixes
		{
			get{ return fixes; }
		}

		public Release( string version, DateTime releaseDate, bool isTestVersion )
		{
			Version = version;
			ReleaseDate = releaseDate;
			IsTestVersion = isTestVersion;
		}

		/// <summary>
		/// The loop runs until the reader reaches the end of its input, not just the end of this
		/// element, so every matching element after it in the stream is added to this one release.
		/// </summary>
		public static Release ReadXMLElement( XmlReader xmlReader )
		{
			xmlReader.MoveToContent();
			// The date is read as local time. A missing or badly formed ReleaseDate or
			// IsTestVersion attribute makes the XmlConvert call throw before any list is filled.
			Release release = new Release( xmlReader.GetAttribute( "Version" ),
			                               XmlConvert.ToDateTime( xmlReader.GetAttribute( "ReleaseDate" ), XmlDateTimeSerializationMode.Local ),
			                               XmlConvert.ToBoolean( xmlReader.GetAttribute( "IsTestVersion" ) ) );
			// ReadElementContentAsString already moves past its element, so the reader advances
			// only on other nodes and an entry written right after another is not skipped.
			while( !xmlReader.EOF )
			{
				switch( xmlReader.Name )
				{
				case "NewFeature" :
					string feature = xmlReader.ReadElementContentAsString();
					release.Features.Add( feature );
					break;
				case "Change" :
					string change = xmlReader.ReadElementContentAsString();
					release.Changes.Add( change );
					break;
				case "Fix" :
					string fix = xmlReader.ReadElementContentAsString();
					release.Fixes.Add( fix );
					break;
				default :
					xmlReader.Read();
					break;
				}
			}
			return release;
		}

		private readonly List<string> features = new List<string>();
		private readonly List<string> changes = new List<string>();
		private readonly List<string> fixes = new List<string>();
	}
}
