/*
 * Switches a character's skinned mesh between three looks: its original material, an outline
 * material for the chosen state and a second shader material for death. Awake must run first,
 * because it captures the renderer and the original material and color, and builds the other two
 * materials. A texture given through SetMainTexure is remembered and copied onto whichever
 * material each switch installs.
 */
using UnityEngine;

public class CharacterRender : MonoBehaviour {

	private SkinnedMeshRenderer skinRender;
	
	// skin 
	private Material normalMaterial;
	private Material choosedMaterial;
    private Material deathMaterial;

    private Color normalColor;
    private Texture mainTexture;

	void Awake ()
    {
		// Only the first SkinnedMeshRenderer found among the children is driven, so a character
		// with several meshes changes just that one.
		skinRender=gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

        normalMaterial = skinRender.material;
        normalColor = normalMaterial.color;
        choosedMaterial = new Material(Shader.Find("Custom/OutLine"));
        deathMaterial = new Material(Shader.Find("Custom/OccTrans"));
	}

    public void SetMainTexure(Texture _texture)
    {
        if(_texture != null)
        {
            mainTexture = _texture;
            skinRender.material.mainTexture = mainTexture;

            Debug.Log("Character reset texture name: " + mainTexture.name);
        }
    }

	public void ChangeToNormalSkin()
    {
		if (skinRender!=null)
        {
			skinRender.material = normalMaterial;
            if (mainTexture != null)
            {
                skinRender.material.mainTexture = mainTexture;
            }
            // Restores the color captured in Awake, so a tint set on this material meanwhile does
            // not carry over.
            skinRender.material.color = normalColor;
		}
	}


	public void ChangeToChoosedSkin(Color _color)
    {
		if (skinRender != null)
        {
			skinRender.material = choosedMaterial;

            if (mainTexture != null)
            {
                skinRender.material.mainTexture = mainTexture;
            }
            skinRender.material.SetColor("_RimColor", _color);
			skinRender.material.SetFloat("_RimPower", 1.0f);
		}
	}

    public void ChangeToDeadSkin()
    {
		if (skinRender!=null)
        {
			skinRender.material = deathMaterial;

            if (mainTexture != null)
            {
                skinRender.material.mainTexture = mainTexture;
            }
            // Dead skin sets the same rim properties as the chosen skin, but the rim is always
            // white.
            skinRender.material.SetColor("_RimColor", Color.white);
            skinRender.material.SetFloat("_RimPower", 1.0f);
        }
    }

    void OnDestroy()
    {
        // The three materials made in Awake belong to this character alone.
        Destroy(normalMaterial);
        Destroy(choosedMaterial);
        Destroy(deathMaterial);
    }
}
