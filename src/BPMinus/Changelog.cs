/*
 * Builds a changelog from XML. The root element's CurrentVersion and CurrentTestVersion attributes
 * seed a new Changelog. Each following Release element is then parsed by Release.ReadXMLElement
 * and appended to Releases in document order.
 */
using System.Collections.Generic;

namespace BPMinus
{
	public class Changelog
	{
		private readonly List<Release> releases = new List<Release>();

		public List<Release> Releases { get { return this.releases; } }

		public string CurrentVersion { get; protected set; }

		public string CurrentTestVersion { get; protected set; }

		public Changelog(string currentVersion, string currentTestVersion)
		{
			this.CurrentVersion = currentVersion;
			this.CurrentTestVersion = currentTestVersion;
		}

		public static Changelog ReadXMLElement(System.Xml.XmlReader xmlReader)
		{
			// Get the CurrentVersion attribute and initialize a new changelog
			xmlReader.MoveToContent();
			// XmlReader.GetAttribute returns null for a missing attribute, so an absent version
			// becomes null rather than an error.
			Changelog changelog = new Changelog(xmlReader.GetAttribute("CurrentVersion"), xmlReader.GetAttribute("CurrentTestVersion"));

			// Go through all of the releases
			while (xmlReader.ReadToFollowing("Release"))
			{
				// ReadSubtree restricts the Release parser to the current Release element and its
				// descendants.
				Release release = Release.ReadXMLElement(xmlReader.ReadSubtree());

				// Add the Release entry
				changelog.Releases.Add(release);
			}
			return changelog;
		}
	}
}
