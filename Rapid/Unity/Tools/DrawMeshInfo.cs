/*
 * Draws each vertex normal of the attached mesh as a world-space ray and outlines the mesh bounds,
 * during the gizmo pass. It looks up the MeshFilter once and copies the normals into serialized
 * fields so they appear in the inspector.
 */
using System.Linq;
using UnityEngine;

namespace Rapid.Unity.Tools
{
	/// <summary>
	/// Draw mesh info.
	/// </summary>
	public class DrawMeshInfo : MonoBehaviour
	{
	    private MeshFilter _meshFilter;

	    [SerializeField]
		private int normalsCount;
		
		[SerializeField]
		private Vector3[] normals;
		
		public Color drawColor = Color.white;
		public float NormalLength = 1;
		
		void OnDrawGizmos()
		{
		    if (_meshFilter == null) {
		        _meshFilter = GetComponent<MeshFilter>();
		    }
		    
			Mesh mesh = _meshFilter.sharedMesh;
	        
			if (mesh == null)
			    return;
		    
			normals = mesh.normals;
			normalsCount = normals.Length;
				
			// Clamping to the smaller count keeps index i valid in both the normals and vertices
			// arrays.
			int count = Mathf.Min (normalsCount, mesh.vertexCount);
			for ( int i = 0; i < count; i++ )
				Debug.DrawRay( transform.TransformPoint( mesh.vertices[i] ), transform.TransformDirection(normals[i]) * NormalLength, drawColor );
				
			Drawing.DebugDrawBounds(new Bounds(transform.position + mesh.bounds.center, mesh.bounds.size), drawColor);
		}
	}
}
