using UnityEngine;

public class HoloMaterialChange : MonoBehaviour
{

    Material[] changeToMaterial = new Material[3];
    public GameObject card;
	public Texture[] Textures;
	public Texture[] HFMasks;

    // Start is called before the first frame update
    void Start()
    {
        // Requires a MeshRenderer with at least three materials, or this throws; materials returns
        // per-renderer instances.
        changeToMaterial[0] = GetComponent<MeshRenderer>().materials[0];
        changeToMaterial[1] = GetComponent<MeshRenderer>().materials[1];
        changeToMaterial[2] = GetComponent<MeshRenderer>().materials[2];
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
