using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace BPMinus
{
	/// <summary>
	/// An observable collection for playlists
	/// </summary>
	public class PlaylistCollection : SortableObservableCollection<Playlist>, ICloneable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaylistCollection"/> class.
		/// </summary>
		public PlaylistCollection()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaylistCollection"/> class that contains items copied from the specified list
		/// </summary>
		/// <param name="list">The list from which to copy items</param>
		public PlaylistCollection(List<Playlist> list)
			: this((IEnumerable<Playlist>)list)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaylistCollection"/> class that contains items copied from the specified collection
		/// </summary>
		/// <param name="collection">The collection from which to copy items</param>
		public PlaylistCollection(IEnumerable<Playlist> collection)
			: base(collection)
		{
			// The copied playlists raise no collection change, so they are hooked here as
			// OnCollectionChanged hooks added ones.
			foreach (Playlist playlist in this.Items)
			{
				Hook(playlist);
			}
		}

		/// <summary>
		/// Event raised when the collection contents mave have been modified
		/// </summary>
		public event EventHandler SaveRequested;

		/// <summary>
		/// Returns a copy of the object
		/// </summary>
		/// <returns>A copy of the object</returns>
		public object Clone()
		{
			// Each playlist is cloned rather than shared, so edits to the copy never touch this
			// collection's playlists.
			PlaylistCollection newPlaylistCollection = new PlaylistCollection();
			foreach (Playlist playlist in this.Items)
			{
				newPlaylistCollection.Add((Playlist)playlist.Clone());
			}

			return newPlaylistCollection;
		}

		/// <summary>
		/// Reads the playlists from a Playlists element, each Playlist element with its items.
		/// </summary>
		/// <param name="xmlReader">The XML reader, at the start of a Playlists document</param>
		/// <returns>The playlists specified by the element</returns>
		/// <exception cref="PlaylistReadException">The content is not a readable Playlists element</exception>
		public static PlaylistCollection ReadXMLElement(XmlReader xmlReader)
		{
			try
			{
				xmlReader.MoveToContent();
				if (xmlReader.Name != "Playlists")
				{
					throw new PlaylistReadException(string.Format("Expected a Playlists element but found \"{0}\".", xmlReader.Name));
				}

				PlaylistCollection playlists = new PlaylistCollection();
				while (xmlReader.ReadToFollowing("Playlist"))
				{
					// A subtree reader confines Playlist.ReadXMLElement to one element, so this loop
					// resumes after it.
					playlists.Add(Playlist.ReadXMLElement(xmlReader.ReadSubtree()));
				}

				return playlists;
			}
			catch (XmlException ex)
			{
				throw new PlaylistReadException("The playlists are not well-formed XML or hold a value of the wrong type.", ex);
			}
			catch (FormatException ex)
			{
				// A time or date that XmlConvert cannot parse.
				throw new PlaylistReadException("The playlists hold a time or date in the wrong format.", ex);
			}
		}

		/// <summary>
		/// Writes a Playlists element in the layout ReadXMLElement reads: one child per playlist.
		/// </summary>
		/// <param name="xmlWriter">The xml writer</param>
		public void WriteXMLElement(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Playlists");

			foreach (Playlist playlist in this.Items)
			{
				playlist.WriteXMLElement(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Raises the <see cref="SaveRequested"/> event
		/// </summary>
		private void RequestSave()
		{
			// With no subscriber the save request is dropped silently.
			if (SaveRequested != null)
			{
				SaveRequested(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clearing raises a reset that lists no removed playlists, so they are unhooked here first
		/// </summary>
		protected override void ClearItems()
		{
			foreach (Playlist playlist in this.Items)
			{
				Unhook(playlist);
			}

			base.ClearItems();
		}

		/// <summary>
		/// Called when the collection contents has changed
		/// </summary>
		/// <param name="e">Event data describing the changes</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);

			// Handlers are detached from removed playlists first so a playlist dropped from the
			// collection no longer triggers saves here.
			if (e.OldItems != null)
			{
				foreach (Playlist playlist in e.OldItems)
				{
					Unhook(playlist);
				}
			}

			// Added playlists are hooked so that edits, sorts and property changes inside them
			// also request a save.
			if (e.NewItems != null)
			{
				foreach (Playlist playlist in e.NewItems)
				{
					Hook(playlist);
				}
			}

			// Every collection change, including a plain move or reset, requests a save.
			RequestSave();
		}

		/// <summary>
		/// Hooks a contained playlist so that edits, sorts and property changes inside it request a save
		/// </summary>
		/// <param name="playlist">The playlist</param>
		private void Hook(Playlist playlist)
		{
			playlist.CollectionChanged += playlist_CollectionChanged;
			playlist.Sorted += playlist_Sorted;
			playlist.PropertyChanged += playlist_PropertyChanged;
		}

		/// <summary>
		/// Unhooks a playlist that has left the collection, so it no longer requests saves
		/// </summary>
		/// <param name="playlist">The playlist</param>
		private void Unhook(Playlist playlist)
		{
			playlist.CollectionChanged -= playlist_CollectionChanged;
			playlist.Sorted -= playlist_Sorted;
			playlist.PropertyChanged -= playlist_PropertyChanged;
		}

		/// <summary>
		/// Called after a playlist contained by the collection has been sorted
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">Event data</param>
		private void playlist_Sorted(object sender, EventArgs e)
		{
			RequestSave();
		}

		/// <summary>
		/// Called when a property of a playlist contained by the collection has changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">Event data describing the change</param>
		private void playlist_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RequestSave();
		}

		/// <summary>
		/// Called when a playlist's contents have changed
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event data describing the change</param>
		private void playlist_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RequestSave();
		}
	}
}
