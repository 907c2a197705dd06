/*
 * Holds public 2D points plus visual and collision meshes; Start and Update are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollisionShape2D : MonoBehaviour
{
    public List<Vector2> m_points;
    
    public Mesh m_visualMesh;
    public Mesh m_collisionMesh;
    
	void Start()
	{

	}
	
	void Update()
	{

	}
}
