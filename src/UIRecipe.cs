/*
 * Drives one recipe slot in a list, showing either a filled recipe or an empty placeholder.
 * Callers set the recipe properties and then call RefreshUI, or call SetEmpty to clear the slot.
 * Each public entry point first runs Init, which finds the child labels and caches the container's
 * starting color once. SetNameColor supplies the text colors that RefreshUI later applies, and
 * RecipeSelected highlights the button when a given ID matches.
 */
using UnityEngine;

public class UIRecipe : MonoBehaviour
{
    public Texture2D EmptyContainer;

    public UIButton Button;

    private int _recipeID;
    private string _recipeName;
    private Texture2D _recipeIcon;
    private int _recipeRarity;
    private bool _craftable;

    private Color _defaultColor;
    private Color _notCraftableColor;
    private Color _defaultTextColor;
    private Color _notCraftableTextColor;

    private UIContainer _uiRecipeContainer;
    private UILabel _uiRecipeIcon;
    private UILabel _uiRecipeName;
    private UILabel _uiRecipeRarityIcon;
    private UIItemInspector _inspector;

    /// <summary>
    /// Guards Init so child lookups and the default color capture happen only once, even when
    /// SetEmpty or RefreshUI run before Start.
    /// </summary>
    private bool _init;

    public int RecipeID
    {
        get
        {
            return _recipeID;
        }

        set
        {
            _recipeID = value;
        }
    }

    public Texture2D RecipeIcon
    {
        get
        {
            return _recipeIcon;
        }

        set
        {
            _recipeIcon = value;
        }
    }

    public string RecipeName
    {
        get
        {
            return _recipeName;
        }

        set
        {
            _recipeName = value;
        }
    }

    public bool RecipeCraftable
    {
        get
        {
            return _craftable;
        }

        set
        {
            _craftable = value;
        }
    }

    public int RecipeRarity
    {
        get
        {
            return _recipeRarity;
        }

        set
        {
            _recipeRarity = value;
        }
    }

    public UIItemInspector Inspector
    {
        get
        {
            return _inspector;
        }

        set
        {
            _inspector = value;
        }
    }

    /// <summary>
    /// Init is idempotent, so calls made before Start have already prepared the references.
    /// </summary>
    void Start()
    {
        Init();
        RefreshUI();
    }

    private void Init()
    {
        if (!_init)
        {
            _uiRecipeContainer = GetComponent<UIContainer>();
            // FindChild returns null when a child with this exact name is missing, which makes
            // GetComponent throw here.
            _uiRecipeIcon = transform.FindChild("1_RecipeIcon").GetComponent<UILabel>();
            _uiRecipeName = transform.FindChild("2_RecipeName").GetComponent<UILabel>();
            _uiRecipeRarityIcon = transform.FindChild("3_RecipeRarityIcon").GetComponent<UILabel>();
            _inspector = _uiRecipeIcon.GetComponent<UIItemInspector>();

            // Captured on the first Init, so this is the container's starting color rather than a
            // color set by a later SetColor call.
            _defaultColor = _uiRecipeContainer.GetColor();
            _notCraftableColor = new Color(1f, 1f, 1f, 0.8f);

            _init = true;
        }
    }

    public void SetEmpty()
    {
        Init();

        Button.SetDisplay(false);

        _recipeID = 0;
        _recipeIcon = null;
        _recipeName = string.Empty;
        _recipeRarity = 0;
        Button.MessageDataOnClick = string.Empty;
        _craftable = false;

        // The EmptyContainer texture marks the slot as empty, and RefreshUI clears it again.
        _uiRecipeContainer.Style.normal.background = EmptyContainer;

        _uiRecipeRarityIcon.Style.normal.background = null;
        _uiRecipeIcon.Style.normal.background = null;

        _uiRecipeName.SetText(string.Empty);
    }

    public void RefreshUI()
    {
        Init();

        Button.SetDisplay(true);
 
        _uiRecipeContainer.Style.normal.background = null;

        _uiRecipeIcon.Style.normal.background = _recipeIcon;

        _uiRecipeName.SetText(_recipeName);

        _uiRecipeRarityIcon.Style.normal.background = null;

        _uiRecipeContainer.SetColor(_craftable ? _defaultColor : _notCraftableColor);
        // If SetNameColor was never called, both text colors are still default(Color), which is
        // transparent black.
        _uiRecipeName.Style.normal.textColor = _craftable ? _defaultTextColor : _notCraftableTextColor;
    }

    public void RecipeSelected(int selectedRecipeID)
    {
        Init();
        // After SetEmpty the ID is 0, so passing 0 here also selects an empty slot.
        Button.ButtonSelection(selectedRecipeID == _recipeID);
    }

    /// <summary>
    /// Only stores the colors and does not redraw, so RefreshUI must run afterwards for them to
    /// appear.
    /// </summary>
    public void SetNameColor(Color color)
    {
        _defaultTextColor = color;
        // Keeps the RGB and scales alpha, so (1, 0.5, 0, 1) becomes (1, 0.5, 0, 0.8) for recipes
        // that are not craftable.
        _notCraftableTextColor = new Color(_defaultTextColor.r, _defaultTextColor.g, _defaultTextColor.b, _defaultTextColor.a * 0.8f);
    }
}
