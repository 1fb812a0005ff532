/*
 * Textures a fixed set of scene objects and shows or hides them from string settings. DEFAULT
 * picks a resource path from a built-in table, a value holding the textures folder path loads from
 * Resources, an http or https value is downloaded, and any other value is appended to a fixed base
 * address and downloaded. One table maps each setting to object nicknames, another maps nicknames
 * to objects found by scene path at construction. customize textures the objects, then toggles
 * their skinned mesh renderers, then raises customizeReady through HugoUtil.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Boo.Lang;

[System.Serializable]
public class CustomHugo
{
    /// <summary>
    /// These are the setting fields. Empty or null hides the matching objects; other values name a
    /// texture. customHugoAttrs must spell these names exactly, since customize reads them by
    /// reflection.
    /// </summary>
    public string pele = "DEFAULT";
    public string calca = "DEFAULT";
    public string manga_curta;

    public string manga_longa = "DEFAULT";
    public string manga_longa_sem_gravata;

    public string chapeu_natal;
    public string chapeu_palha;

    public string cinto = "DEFAULT";

    public GameObject bracosGameObject;
    public GameObject cabecaGameObject;
    public GameObject cabeloGameObject;
    public GameObject calcaGameObject;
    public GameObject camisaMangaCurtaGameObject;
    public GameObject camisaMangaLongaGameObject;
    public GameObject camisaMangaLongaSemGravataGameObject;
    public GameObject chapeuNatalGameObject;
    public GameObject chapeuPalhaGameObject;
    public GameObject cintoGameObject;
    public GameObject sapatoGameObject;

    /// <summary>
    /// Order matters: a later setting overwrites the texture and visibility of objects shared with
    /// earlier ones, so cinto, being last, decides the cinto object that calca also lists.
    /// </summary>
    private string[] customHugoAttrs = {"pele", "calca", "manga_curta", "manga_longa", "manga_longa_sem_gravata", "chapeu_natal", "chapeu_palha", "cinto"};

    //TEXTURES DEFAULTS CONFIGS
    private Hash defaultsTexturesUrl = new Hash {
        {"pele", "Hugo/Textures/PELE_DEFAULT"},
        {"calca", "Hugo/Textures/CALCA_DEFAULT"},
        {"manga_curta", "https://api.avatar-textures.example/unity/texturas/CAMISA_CURTA_CBF.tga"},
        {"manga_longa", "Hugo/Textures/CAMISA_LONGA_DEFAULT"},
        {"manga_longa_sem_gravata", "Hugo/Textures/CAMISA_LONGA_SAOJOAO"},
        {"chapeu_natal", "Hugo/Textures/CHAPEU_NATAL_DEFAULT"},
        {"chapeu_palha", "Hugo/Textures/CHAPEU_PALHA_DEFAULT"},
        {"cinto", "Hugo/Textures/CALCA_DEFAULT"}
    };

    // OBJETOS DO SCRITP E FUNCOES DOS CAMPOS
    private Hash gameObjectsNicksLists = new Hash {
        {"pele", new string[] {"bracos", "cabeca", "cabelo"}},
        {"calca", new string[] {"calca", "cinto", "sapato"}},
        {"manga_curta", new string[] {"camisaMangaCurta"}},
        {"manga_longa", new string[] {"camisaMangaLonga"}},
        {"manga_longa_sem_gravata", new string[] {"camisaMangaLongaSemGravata"}},
        {"chapeu_natal", new string[] {"chapeuNatal"}},
        {"chapeu_palha", new string[] {"chapeuPalha"}},
        {"cinto", new string[] {"cinto"}}
    };

    /// <summary>
    /// GameObject.Find runs while the instance is constructed, so the objects must already be in
    /// the scene then; a missing one is stored as null.
    /// </summary>
    private Hash gameObjects = new Hash {
        {"bracos", GameObject.Find("Hugo/UNT-BRACOS")},
        {"cabeca", GameObject.Find("Hugo/UNT-CABECA")},
        {"cabelo", GameObject.Find("Hugo/UNT-CABELO")},
        {"calca", GameObject.Find("Hugo/UNT-CALCA")},
        {"camisaMangaCurta", GameObject.Find("Hugo/UNT-CAMISA_MCURTA")},
        {"camisaMangaLonga", GameObject.Find("Hugo/UNT-CAMISA_MLONGA")},
        {"camisaMangaLongaSemGravata", GameObject.Find("Hugo/UNT-CAMISA_MLONGA_SGRAVATA")},
        {"chapeuNatal", GameObject.Find("Hugo/UNT-CHAPEU_NATAL")},
        {"chapeuPalha", GameObject.Find("Hugo/UNT-CHAPEU_PALHA")},
        {"cinto", GameObject.Find("Hugo/UNT-CINTO")},
        {"sapato", GameObject.Find("Hugo/UNT-SAPATO")}
    };
    

    /// <summary>
    /// A caller must drive this as a coroutine. Each yield suspends until its download finishes, so
    /// downloads run one at a time.
    /// </summary>
    public virtual IEnumerator customize()//Supports Hugo clothes customization. 
    {
        string attrValue;
        object gameObjectsNicksList;
        GameObject gameObj;
       
        for (int i = 0; i < customHugoAttrs.Length; i++) //For each custom attr
        {
            // GetField returns null for a name that is not a public field, and GetValue would then
            // throw. A null field converts to an empty string here.
            attrValue = System.Convert.ToString(GetType().GetField(customHugoAttrs[i]).GetValue(this));

            if(!string.IsNullOrEmpty(attrValue))
            {
                Texture newTexture = null;

                if(attrValue == "DEFAULT")
                {
                    newTexture = Resources.Load(System.Convert.ToString(defaultsTexturesUrl[customHugoAttrs[i]])) as Texture;
                }
                else if(attrValue.Contains("Hugo/Textures/"))
                {
                    newTexture = Resources.Load(attrValue) as Texture;
                }
                else if(attrValue.Contains("http://") || attrValue.Contains("https://"))
                {
                    // The 512 by 512 texture is only a target; LoadImageIntoTexture replaces its
                    // size and contents with the downloaded image.
                    newTexture = new Texture2D(512,512);
                    var www = new WWW(attrValue);
                    yield return www;
                    www.LoadImageIntoTexture((Texture2D)newTexture);
                }
                else
                {
                    newTexture = new Texture2D(512,512);
                    var www = new WWW("//api.avatar-textures.example/unity/textures/" + attrValue);
                    yield return www;
                    www.LoadImageIntoTexture((Texture2D)newTexture);
                }

                // Aplica a textura caso encontre o nick do game object que pertence ao atributo.
                if (newTexture) 
                {
                    gameObjectsNicksList = gameObjectsNicksLists[customHugoAttrs[i]];

                    foreach(string gameObjectAttr in (IEnumerable)gameObjectsNicksList)
                    {
                        gameObj = (GameObject)gameObjects[gameObjectAttr];
                        // Renderer.material gives each renderer its own material instance, so
                        // other objects sharing the original material keep their texture. Every
                        // listed object needs a Renderer.
                        gameObj.GetComponent<Renderer>().material.mainTexture = newTexture;
                    }
                
                }   
            }

        }

        // Configura o determina se o game object irá aparecer na cena caso tenha valor
        for (int i = 0; i < customHugoAttrs.Length; i++) //For each custom attr
        {
            attrValue = System.Convert.ToString(GetType().GetField(customHugoAttrs[i]).GetValue(this));
            gameObjectsNicksList = gameObjectsNicksLists[customHugoAttrs[i]];

            foreach(string gameObjectAttr in (IEnumerable)gameObjectsNicksList)
            {
                gameObj = (GameObject)gameObjects[gameObjectAttr];
                
                var skinnedMeshRenderer = gameObj.GetComponent<SkinnedMeshRenderer>();
                // Example: manga_curta left null becomes an empty string, so camisaMangaCurta's
                // renderer is disabled. A DEFAULT value keeps it enabled even if no texture
                // loaded.
                skinnedMeshRenderer.enabled = attrValue != null && attrValue.Length > 0;
            }

        }
        
        // disparando evento que a customização está finalizada
        HugoUtil.dispatchEvent("customizeReady");
    }

   public virtual void Main() { }
}
