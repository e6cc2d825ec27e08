/*
 * Attaches a MovieInfo record to a scene object through its Data property.
 */
using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Unity.Gui;

namespace ZalteVio
{
	public class MovieTag : MonoExtended
	{
		public MovieInfo Data { get; set; }
	}
}
