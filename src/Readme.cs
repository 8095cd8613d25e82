/*
 * Stores readme content as a Unity asset: an icon, a title, a flag and an array of text sections.
 */
using UnityEngine;

public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;

	[System.Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
}
