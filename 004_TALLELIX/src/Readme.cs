/*
 * Serialized asset holding an icon, a title, text sections with link fields, and a layout-loaded
 * flag.
 */
using UnityEngine;
using System;

public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;

	[Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
}
