/*
 * Two plain data holders: one pairs a root GameObject and a layer number with a pending Resources
 * request, and the other records a layer, an x and y position and a path.
 */
using UnityEngine;
using UnityEngine.U2D;

public struct PieceLayerLoader
{
    public GameObject root;
    public int layer;
    public ResourceRequest loader;

    public PieceLayerLoader(GameObject theRoot, int theLayer, ResourceRequest theLoader)
    {
        root = theRoot;
        layer = theLayer;
        loader = theLoader;
    }
}
public struct PieceLayerData 
{
    public int layer;
    public int x;
    public int y;
    public string path;

    public PieceLayerData(int layer, int x, int y, string path)
    {
        this.layer = layer;
        this.x = x;
        this.y = y;
        this.path = path;
    }
}
