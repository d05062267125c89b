/*
 * A full-screen store screen shows a top bar with a back button and a title label above a scroll
 * area, and swaps the scroll area's contents between a grid of pack types and a vertical list of
 * packs carrying one type's tag. Navigation state lives in the back button's name: each Show
 * method rewrites it, and DoBack parses it to pick the previous view. Type tiles and pack rows
 * raise delegates that StoreScreen subscribes to, which is how a tap moves from the grid to a
 * list. The file also holds two finger-gesture routers, one for scroll areas and one that splits
 * gestures between character selection and the camera, and a box label that shows running or
 * counting-down time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Root store panel. Its children are the bar image, the back button, the title label and the
/// scroll area, and all pack widgets are built inside the scroll area's viewport so that
/// ClearChildren on the viewport removes a whole view at once.
/// </summary>
public class StoreScreen : GiraffeMainAppScreen
{
    UScrollArea mStoreArea;
    UAbstractButton backBtn;
    ULabel crumLabel;
    string currentType;
    
    /// <summary>
    /// Lays out a bar across the top whose height is a power of two, a square back button at its
    /// left, the title label after it, and the scroll area filling the space below. Store content
    /// is not built here, so the scroll area stays blank until a Show method is called.
    /// </summary>
    public StoreScreen(UWidget parent, LayoutMargins layout, GiraffeAppState isc) : base(parent, layout, isc, UWidget.Orientation.Vertical)
    {
        this.SetFullScreen();
        
        bool showBorders = false;
        
        this.SetFlatColor("StoreBackground", new Color(0f,0f,0f,1.0f));
        this.SetFlatColor("StoreBackground", new Color(1f,0f,0f,0.3f));
        
        Rect barRect;
        Texture2D crumTexture;
        
        // Bar height is the largest power of two not above 10% of the screen height; for a
        // 768-pixel screen, 76.8 gives log2 of about 6.26, which floors to 6, so the bar is 64
        // pixels.
        float crumH = lower_power_of_two( rect.height*0.1f);
        crumTexture = ResourceLocator.FindResource<Texture2D>("UI/tg.crumBar");
        barRect = new Rect(0, 0, rect.width, crumH);
        UImageWidget crumImage = new UImageWidget(this);
        crumImage.rect = barRect;
        crumImage.Image = crumTexture;
        
        // Square button whose side equals the bar height, so it fills the bar's left corner.
        Rect backBtnRect = new Rect(0, 0, crumH, crumH);
        backBtn = new USkinLessButton(this);
        backBtn.rect = backBtnRect;
        backBtn.DisplayBorders = showBorders;
        backBtn.Icon = ResourceLocator.FindResource<Texture2D>("UI/tg.back.02");
        backBtn.OnClick = this.DoBack;
        // The text after "back-to:" names the view that DoBack returns to; the Show methods
        // overwrite this name each time they switch views.
        backBtn.name = "back-to:story";
        
        crumLabel = new ULabel(this, string.Empty);
        // The label starts 2.5 button widths in, leaving a gap after the back button; with a
        // 64-pixel bar it starts at x = 160 and takes the rest of the width.
        crumLabel.rect = new Rect(backBtnRect.width * 2.5f, barRect.y, barRect.width - backBtnRect.width*2.5f, barRect.height);
        crumLabel.Text = "Background Packs";
        crumLabel.alignment = TextAnchor.MiddleLeft;
        crumLabel.font = mAppState.FontMgr.LoadClosestFont("nevis", 30, false);
        crumLabel.DisplayBorders = showBorders;
        
        // Reuses barRect for the area under the bar: it starts at the bar's height and takes the
        // remaining height, so bar and store area never overlap.
        barRect = new Rect(0, barRect.height, rect.width, rect.height - barRect.height);
        
        mStoreArea = new UScrollArea(this);
        mStoreArea.rect = barRect;
        mStoreArea.DisplayBorders = showBorders;
        
        // The indicator width scales with the layout ratio; ShowTypedPacksAsStoreContents
        // subtracts this width so the rows don't run under it.
        UImageWidget scrollIndicator = mStoreArea.CreateScrollIndicator( 16.0f * layout.scalingRatio);
        scrollIndicator.Background = "UI/ScrollIndicator";
        
        // Runs in the constructor, before any Show method can enumerate Store.AllPacks.
        Store.Initialize(null);
        
        // The app toolbar is hidden while this screen is active and shown again when it is
        // deactivated.
        this.ActivationEvent += new UActivatedPanel.ActivationDelegate(mAppState.HideToolBar);
        this.DeactivationEvent += new UActivatedPanel.ActivationDelegate(mAppState.ShowToolBar);
        
    }
    
    /// <summary>
    /// Rounds x up to a power of two as 2 to the ceiling of log2(x); 76.8 gives log2 of about 6.26,
    /// which rounds up to 7, so the result is 128.
    /// </summary>
    float upper_power_of_two(float x)
    {
        string logs = string.Empty;
        logs += "x == " + x + "\n";
        logs += "Mathf.Ceil(Mathf.Log(x)/Mathf.Log(2)) == " + Mathf.Ceil(Mathf.Log(x) / Mathf.Log(2)) + "\n";
        logs += "Mathf.Pow(2, Mathf.Ceil(Mathf.Log(x)/Mathf.Log(2))) == " + Mathf.Pow(2,Mathf.Ceil(Mathf.Log(x)/Mathf.Log(2))) + "\n";
        return Mathf.Pow(2, Mathf.Ceil(Mathf.Log(x) / Mathf.Log(2)));
    }
    
    /// <summary>
    /// Rounds x down to a power of two as 2 to the floor of log2(x); 76.8 gives 64.
    /// </summary>
    float lower_power_of_two(float x)
    {
        return Mathf.Pow(2, Mathf.Floor(Mathf.Log(x)/Mathf.Log(2)));
    }
    
    /// <summary>
    /// Returns whichever power of two is nearer to x; 76.8 is 12.8 from 64 and 51.2 from 128, so 64
    /// wins. On a tie, such as 96 between 64 and 128, the strict less-than sends the result to the
    /// upper value.
    /// </summary>
    float closer_power_of_two(float x)
    {
        float low = lower_power_of_two(x);
        float high = upper_power_of_two(x);
        
        if( (x - low) < (high - x))
            return low;
        else
            return high;
    }
    
    /// <summary>
    /// Reads the name of the widget that fired the click and strips the "back-to:" prefix. A
    /// leading underscore means "return to the pack list of the type that follows", "story" pops
    /// this screen off the app's screen stack, and "types" rebuilds the type grid. Any other name
    /// does nothing.
    /// </summary>
    public void DoBack()
    {
        
        UWidget sender = UWidget.sender();
        string destination = sender.name.Replace("back-to:",string.Empty);
        
        if(destination.StartsWith("_"))
        {
            // Replace removes every underscore in the string, not only the leading one, so "_a_b"
            // becomes "ab" before it is used as a pack type.
            destination = destination.Replace("_",string.Empty);
            ShowTypedPacksAsStoreContents(destination);
        }
        else
        {
            if(destination == "story")
            {
                mAppState.PopActiveScreen();
            }
            else if(destination == "types")
            {
                ShowTypesAsStoreContents();
            }
            
        }
    }
    /// <summary>
    /// Builds the top-level view: the back button now leaves the store, the viewport is cleared,
    /// and eight type tiles are placed in a grid of four columns and two rows sized from the scroll
    /// area.
    /// </summary>
    public void ShowTypesAsStoreContents()
    {
        backBtn.name = "back-to:story";
        
        mStoreArea.Viewport().ClearChildren();
        
        crumLabel.Text = "Tellagami Store : All";
        List<string> types = new List<string>();
        types.Add("character");
        types.Add("backgrounds");
        types.Add("story packs");
        types.Add("features");
        types.Add("sounds");
        types.Add("animations");
        types.Add("emotions");
        types.Add("props");
        
        int itemsPerRow = 4;
        int itemsPerColumn = 2;
        
        // Each cell is a quarter of the area's width and half its height; a 1024x704 area gives
        // 256x352 cells.
        float itemW = mStoreArea.rect.width / itemsPerRow;
        float itemH = mStoreArea.rect.height / itemsPerColumn;
        
        // Passed to every tile as its thumbnail size.
        Vector2 itemSize = new Vector2(100,100);
        
        
        // The first tile is inset by the layout margins, and each tile is narrowed by half a
        // horizontal margin and shortened by a full vertical margin so neighbours keep a gap.
        Rect itemRect = new Rect(layout.HorizontalMargin, layout.VerticalMargin, itemW - layout.HorizontalMargin/2, itemH - layout.VerticalMargin);
        
        int itemIndex = 0;
        foreach(string type in types)
        {
            this.AddPackTypeWidget(type,itemRect, itemSize);
            
            // itemIndex counts tiles within the current row. After the fourth tile it resets and
            // the next rect returns to the left margin one tile height lower; otherwise the rect
            // steps right by one tile width.
            if((itemIndex+1) == itemsPerRow)
            {
                itemRect = new Rect(layout.HorizontalMargin, itemRect.y + itemRect.height, itemRect.width, itemRect.height);
                itemIndex = 0;
            }
            else
            {
                itemRect = new Rect(itemRect.x + itemRect.width, itemRect.y, itemRect.width, itemRect.height);
                itemIndex++;
            }
        }
    }
    
    /// <summary>
    /// Shows every pack whose tags contain packType as a vertical list of rows, and sets the back
    /// button so DoBack returns to the type grid.
    /// </summary>
    public void ShowTypedPacksAsStoreContents(string packType)
    {
        backBtn.name = "back-to:types";
        
        mStoreArea.Viewport().ClearChildren();
        
        // Built with user overrides off, so user settings don't change the title casing;
        // ToTitleCase turns "story packs" into "Story Packs".
        TextInfo info = new CultureInfo("en-US", false).TextInfo;
        
        crumLabel.Text = info.ToTitleCase(packType);
        
        // Starts one row from the layout's top-left button slot, moved half a margin up and left.
        Rect widgetRect = layout.TopLeftButtonRect();
        widgetRect.x -= layout.HorizontalMargin/2f;
        widgetRect.y -= layout.VerticalMargin / 2f;
        
        // Rows span the scroll area less both horizontal margins and the scroll indicator, and are
        // 1.5 times the button height.
        widgetRect.width = mStoreArea.rect.width - (layout.HorizontalMargin * 2) - mStoreArea.ScrollIndicator().rect.width;
        widgetRect.height *= 1.5f;
        
        // Rows appear in Store.AllPacks enumeration order; packs without the tag are skipped, so
        // they don't advance widgetRect and leave no gap.
        foreach(KeyValuePair<string,AssetPack> kvp in Store.AllPacks)
        {
            if(!kvp.Value.tags.Contains(packType))
                continue;
            
            this.AddPackWidget(kvp.Value, widgetRect);
            widgetRect = layout.NextVertical(widgetRect);
        }
        
    }
    
    public void ShowPackAsStoreContents(AssetPack p)
    {
    }
    
    /// <summary>
    /// Creates one pack row in the viewport, so the next ClearChildren removes it, and connects its
    /// buy tap to ShowPackAsStoreContents with the row's pack.
    /// </summary>
    protected void AddPackWidget(AssetPack pack, Rect widgetRect)
    {
        StorePackWidget storePackWidget = new StorePackWidget(mStoreArea.Viewport(), pack, widgetRect, layout, mAppState);
        storePackWidget.OnStorePackSelected += new StorePackWidget.StorePackSelected(ShowPackAsStoreContents);
    }
    
    /// <summary>
    /// Creates a detailed info panel for one pack inside the viewport, at the given rect.
    /// </summary>
    protected void AddPackInfoWidget(AssetPack pack, Rect widgetRect)
    {
        StorePackInfoWidget storePackInfoWidget = new StorePackInfoWidget(mStoreArea.Viewport(), pack, widgetRect, layout, mAppState);
    }
    
    /// <summary>
    /// Creates one type tile in the viewport; tapping it calls ShowTypedPacksAsStoreContents with
    /// this type string, which is how the grid leads into a pack list.
    /// </summary>
    protected void AddPackTypeWidget(string type, Rect widgetRect, Vector2 thumbSize)
    {
        StorePackTypeWidget typeSummaryWidget = new StorePackTypeWidget(mStoreArea.Viewport(), type, widgetRect, layout, thumbSize, mAppState);
        typeSummaryWidget.OnStorePackTypeSelected += new StorePackTypeWidget.StorePackTypeSelected(ShowTypedPacksAsStoreContents);
    }
    
    
    
    /// <summary>
    /// Opens the first pack, in Store.AllPacks order, whose entitlements include ent, and stops
    /// there. If no pack has it, the list shown depends on the exact runtime type of ent, because
    /// GetType equality does not match subclasses, and any other entitlement type leaves the view
    /// as it was.
    /// </summary>
    public void DisplayPackContainingEntitlement(
		Entitlement ent
	){
        foreach(KeyValuePair<string, AssetPack> kvp in Store.AllPacks)
        {
            if(kvp.Value.Entitlements.Contains(ent))
            {
                ShowPackAsStoreContents(kvp.Value);
                return;
            }
        }
        
        if(ent.GetType() == typeof(CharacterPartEntitlement))
        {
            this.ShowTypedPacksAsStoreContents("character");
        }
        else if(ent.GetType() == typeof(FeatureEntitlement))
        {
            this.ShowTypedPacksAsStoreContents("features");
        }
        
	}
	
}
/// <summary>
/// Grid tile for one pack type: a centred square holding an icon over a title, with a transparent
/// button over the square that reports the type when tapped.
/// </summary>
class StorePackTypeWidget : UWidget
{
    string mType;
    
    public delegate void StorePackTypeSelected(string selectedType);
    public StorePackTypeSelected OnStorePackTypeSelected;
    
    public StorePackTypeWidget(UWidget parent, string type, Rect initRect, LayoutMargins layout, Vector2 thumbSize, GiraffeAppState isc) : base(parent)
    {
        mType = type;
        rect = initRect;
        
        bool showBorders = false;
        
        // The square side is the smaller of the tile's width and height; a 250x346 tile gives a
        // 250 square at (0, 48).
        float sqSize = initRect.height < initRect.width ? initRect.height : initRect.width;
        
        Rect contentRect = new Rect( (initRect.width - sqSize) / 2.0f, (initRect.height - sqSize) /2.0f, sqSize, sqSize);
        
        // Flooring keeps the square on whole pixels, so the icon and label don't land on
        // fractional positions.
        contentRect = new Rect(Mathf.Floor(contentRect.x), Mathf.Floor(contentRect.y), Mathf.Floor(contentRect.width), Mathf.Floor(contentRect.height));
        
        UWidget contentArea = new UWidget(this);
        contentArea.rect = contentRect;
        
        USkinLessButton touchArea = new USkinLessButton(contentArea);
        touchArea.rect = contentRect;
        touchArea.OnClick += OnTypeClicked;
        touchArea.DisplayBorders = showBorders;
        
        // draw the thumbnail
        Rect thumbRect = contentRect;
        // The icon is a square 85% of the content height, centred horizontally at the top; a 200
        // square gives a 170 icon at x = 15, leaving 30 pixels for the title below it.
        thumbRect.height = Mathf.Round(contentRect.height * 0.85f);
        thumbRect.width = Mathf.Round(thumbRect.height);
        thumbRect.x = Mathf.Round((contentRect.width - thumbRect.width)/2.0f);
        thumbRect.y = 0;
        
        UImageWidget packTypeIcon = new UImageWidget(contentArea);
        packTypeIcon.rect = thumbRect;
        // Spaces in the type become hyphens in the resource path, so "story packs" loads
        // "UI/Store/tg.type.story-packs".
        packTypeIcon.Image = ResourceLocator.FindResource<Texture2D>("UI/Store/tg.type." + type.Replace(' ','-'));
        packTypeIcon.DisplayBorders = showBorders;
        
        
        // The title takes the remaining 15% of the height, starting directly below the icon.
        Rect packNameRect = contentRect;
        packNameRect.height = contentRect.height * 0.15f;
        packNameRect.y = thumbRect.height;
        packNameRect.x = 0;
        
        ULabel packTitleLabel = new ULabel(contentArea);
        packTitleLabel.rect = packNameRect;
        packTitleLabel.font = isc.FontMgr.LoadClosestFont("nevis", 24, false);
        packTitleLabel.DisplayBorders = showBorders;
        TextInfo info = new CultureInfo("en-US", false).TextInfo;
        packTitleLabel.Text = info.ToTitleCase(type);
    }
    
    /// <summary>
    /// Raises OnStorePackTypeSelected only when a handler is attached, so a tile without a
    /// subscriber ignores taps.
    /// </summary>
    void OnTypeClicked()
    {
        if(OnStorePackTypeSelected != null)
        {
            OnStorePackTypeSelected(mType);
        }
    }
}

/// <summary>
/// One row of a pack list: a dark box with text on the left and, for locked packs, a price tag in
/// the bottom-right corner and a transparent buy button covering the whole row.
/// </summary>
class StorePackWidget : UBox
{
    AssetPack mPack;
    UImageWidget thumbnail;
    ULabel descLabel;

    UAbstractButton buyBtn;
    ULabel priceLabel;
    
    public delegate void StorePackSelected(AssetPack selectedPack);
    public StorePackSelected OnStorePackSelected;
    
    public StorePackWidget(UWidget parent, AssetPack pack, Rect initRect, LayoutMargins layout, GiraffeAppState isc) : base(parent)
    {
        bool showBorders = false;
        
        rect = initRect;
        mPack = pack;
        
        // The same one-pixel texture is used for every part of the box, so the color set below
        // tints the whole row evenly.
        Texture2D whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
            
        this.CornerImage = whiteTexture;
        this.HSideCorner = whiteTexture;
        this.BGImage = whiteTexture;
        this.VSideImage = whiteTexture;
        
        this.color = new Color(47f/255f,50f/255f,54f/255f,1f);

        Rect widgetRect = new Rect(0f,0f,rect.width,rect.height);
        
        
        
        
        // Covers the whole row and starts hidden; only locked packs make it visible below.
        buyBtn = new USkinLessButton(this, string.Empty);
        buyBtn.DisplayBorders = showBorders;
        buyBtn.rect = widgetRect;
        buyBtn.Visible = false;
        
        Vector2 priceTagSize = new Vector2(70f,20f);
        // A fixed 70x20 price tag anchored to the bottom-right corner, inside the layout margins.
        widgetRect = new Rect(rect.width - priceTagSize.x - layout.HorizontalMargin, rect.height - priceTagSize.y - layout.VerticalMargin, priceTagSize.x, priceTagSize.y);
        priceLabel = new ULabel(this, string.Empty);
        priceLabel.rect = widgetRect;
        priceLabel.alignment = TextAnchor.LowerRight;
        priceLabel.DisplayBorders = showBorders;
        priceLabel.Text = mPack.price;
        priceLabel.Visible = false;
        priceLabel.font = isc.FontMgr.LoadClosestFont("nevis", 20, false);

        // Buying is offered only while the pack is locked, and the row subscribes to the pack's
        // unlock event so it can hide the button and price when the purchase completes.
        if(!mPack.isUnlocked)
        {
            buyBtn.Visible = true;
            buyBtn.OnClick += OnBuyClicked;
            
            priceLabel.Visible = true;
            mPack.OnPackUnlocked += OnUnlock;
        }


        
        // Row content height less top and bottom margins.
        float packItemH = initRect.height - layout.VerticalMargin * 2;
        
        // thumbnail
        float thumbDimension = 1;
        widgetRect = new Rect(0f,0f,thumbDimension,packItemH);
        // Advancing a 1-pixel-wide rect with NextHorizontal gives the left edge of the text
        // column. Each text width subtracts the price tag and the margins so the text stops before
        // the tag.
        widgetRect = layout.NextHorizontal(widgetRect);
        widgetRect = new Rect(widgetRect.x, widgetRect.y + layout.VerticalMargin, initRect.width - widgetRect.x - layout.HorizontalSpacing - priceTagSize.x - layout.HorizontalMargin, layout.LabelHeight() * 1.5f);
        
        ULabel categoryLabel = new ULabel(this, string.Empty);
        categoryLabel.alignment = TextAnchor.LowerLeft;
        categoryLabel.rect = widgetRect;
        categoryLabel.Text = "Some Cateogory";
        categoryLabel.font = isc.FontMgr.LoadClosestFont("nevis", 24, false);
        categoryLabel.DisplayBorders = showBorders;
        
        
        // Moves one row down and replaces the rect with a 1-pixel-high line used as a divider.
        widgetRect = layout.NextVertical(widgetRect);
        widgetRect = new Rect(widgetRect.x, widgetRect.y, initRect.width - widgetRect.x - layout.HorizontalSpacing - priceTagSize.x - layout.HorizontalMargin, 1);
        
        whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
        UImageWidget divider = new UImageWidget(this, whiteTexture);
        divider.rect = widgetRect;
        divider.color = new Color(84f/255f,84f/255f,84f/255f,1f);
        
        // description
        widgetRect = layout.NextVertical(widgetRect);
        // The description block fills from below the divider to the bottom margin, then is halved
        // so two labels stack in it.
        widgetRect = new Rect(widgetRect.x, widgetRect.y,
                              initRect.width - widgetRect.x - layout.HorizontalSpacing - priceTagSize.x - layout.HorizontalMargin,
                              rect.height - widgetRect.y - layout.VerticalMargin);
        
        widgetRect = new Rect(widgetRect.x,
                              widgetRect.y,
                              widgetRect.width,
                              widgetRect.height / 2f);
        
        descLabel = new ULabel(this);
        descLabel.alignment = TextAnchor.UpperLeft;
        descLabel.rect = widgetRect;
        descLabel.Text = "Middle Scrool Classroom";
        descLabel.DisplayBorders = showBorders;
        descLabel.font = isc.FontMgr.LoadClosestFont("nevis", 20, false);
        
        widgetRect = new Rect(widgetRect.x,
                              widgetRect.y + widgetRect.height,
                              widgetRect.width,
                              widgetRect.height);
        
        // The field is reassigned, so descLabel ends up pointing at the second of the two labels.
        descLabel = new ULabel(this);
        descLabel.alignment = TextAnchor.UpperLeft;
        descLabel.rect = widgetRect;
        descLabel.Text = "Illustrated Backgrounds (3 total)";
        descLabel.DisplayBorders = showBorders;
        descLabel.font = isc.FontMgr.LoadClosestFont("nevis", 20, false);
        
    }
    
    
    /// <summary>
    /// Hands the row's pack to the subscriber; StoreScreen.AddPackWidget connects this to
    /// ShowPackAsStoreContents.
    /// </summary>
    void OnBuyClicked()
    {
        if(OnStorePackSelected != null)
        {
            OnStorePackSelected(mPack);
        }
    }
    
    /// <summary>
    /// Runs when the pack reports itself unlocked and hides the buy button and price, so the row
    /// can no longer be tapped to buy.
    /// </summary>
    void OnUnlock()
    {
        UnityGate.DebugLog("unlocked product "+ mPack.id);
        this.buyBtn.Visible = false;
        this.priceLabel.Visible = false;
    }
}

/// <summary>
/// Detailed view of one pack: a title band at the top, a vertically scrolling body holding a
/// horizontal thumbnail strip, a divider and two description labels, and for locked packs a
/// bordered buy button in the title band.
/// </summary>
class StorePackInfoWidget : UBox
{
    AssetPack mPack;
    UImageWidget thumbnail;
    ULabel descLabel;
    
    UAbstractButton buyBtn;
    ULabel priceLabel;
    
    UScrollArea descScrollArea;
    UScrollArea thumbnailScrollArea;
    
    UImageWidget buyImageWidget;
    
    
    public StorePackInfoWidget(UWidget parent, AssetPack pack, Rect initRect, LayoutMargins layout, GiraffeAppState isc) : base(parent)
    {
        bool showBorders = false;
        mPack = pack;
        
        rect = initRect;
        
        this.color = new Color(47f/255f,50f/255f,54f/255f,1f);
        
        Texture2D whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
            
        this.CornerImage = whiteTexture;
        this.HSideCorner = whiteTexture;
        this.BGImage = whiteTexture;
        this.VSideImage = whiteTexture;
        

        Rect widgetRect = new Rect(layout.HorizontalMargin,0f,initRect.width - 2*layout.HorizontalMargin,layout.LabelHeight());
        ULabel categoryLabel = new ULabel(this, string.Empty);
        categoryLabel.alignment = TextAnchor.MiddleLeft;
        categoryLabel.rect = widgetRect;
        categoryLabel.Text = pack.id;
        categoryLabel.Text = "Women's Casual Outfit";
        categoryLabel.DisplayBorders = showBorders;
        categoryLabel.font = isc.FontMgr.LoadClosestFont("nevis", 28, false);
        
        
        // The body starts two vertical margins below the title and takes the full widget width.
        widgetRect = new Rect(0f,categoryLabel.rect.y + categoryLabel.rect.height + layout.VerticalMargin * 2, initRect.width, rect.height);
        
        descScrollArea = new UScrollArea(this);
        descScrollArea.rect = widgetRect;
        descScrollArea.ScrollOrientation = UWidget.Orientation.Vertical;
        descScrollArea.ClipChildren = true;
        descScrollArea.DisplayBorders = showBorders;
        
        // After the body is placed, the title is pushed in by one more margin and stretched to the
        // body's top, so it fills the whole band above the scroll area; the buy button is centred
        // in that same band.
        categoryLabel.rect = new Rect(categoryLabel.rect.x + layout.HorizontalMargin, categoryLabel.rect.y, categoryLabel.rect.width - layout.HorizontalMargin, descScrollArea.rect.y);
        
        //************ Image Row
        float thumbRowH = 178;
        
        // The thumbnail strip is a fixed 178 pixels high.
        widgetRect = new Rect(layout.HorizontalMargin,layout.VerticalMargin,widgetRect.width,thumbRowH);
        
        UImageWidget thumbnailHolder = new UImageWidget(descScrollArea.Viewport());
        thumbnailHolder.Image = whiteTexture;
        thumbnailHolder.color = new Color(27f/255f,30f/255f,36f/255f,1f);
        // A dark backdrop spans the full width and reaches one vertical margin above and below the
        // strip.
        thumbnailHolder.rect = new Rect(0,widgetRect.y - layout.VerticalMargin,initRect.width,widgetRect.height + 2*layout.VerticalMargin);
        
        widgetRect = new Rect(widgetRect.x,widgetRect.y,widgetRect.width - 2*layout.HorizontalMargin,widgetRect.height);
        
        // Horizontal scroll area nested in the vertical body, so thumbnails scroll sideways while
        // the body scrolls up and down.
        thumbnailScrollArea = new UScrollArea(descScrollArea.Viewport());
        thumbnailScrollArea.SharingScroll = true;
        thumbnailScrollArea.rect = widgetRect;
        thumbnailScrollArea.ScrollOrientation = UWidget.Orientation.Horizontal;
        thumbnailScrollArea.ClipChildren = true;
        thumbnailScrollArea.DisplayBorders = showBorders;
        thumbnailScrollArea.Image = whiteTexture;
        thumbnailScrollArea.color = new Color(27f/255f,30f/255f,36f/255f,1f);
        
        whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
        UImageWidget horizontalDivider = new UImageWidget(descScrollArea.Viewport(), whiteTexture);
        // Placed one margin below the strip; its height is set at the end of the constructor, once
        // the description labels have been positioned.
        horizontalDivider.rect = new Rect(0, widgetRect.y + widgetRect.height + layout.VerticalMargin, rect.width, 1);
        horizontalDivider.color = new Color(99f/255f,99f/255f,99f/255f,1f);
        
        //******** Description
        widgetRect.width -= layout.HorizontalMargin;
        widgetRect.x += layout.HorizontalMargin;
        
        
        string longDescription = "Description";
        // Each label gets one label height per text line plus one spare line; the single-line
        // "Description" gets two label heights.
        float descriptionH = layout.LabelHeight() * (longDescription.Split('\n').Length + 1f);
        widgetRect = new Rect(widgetRect.x,
                              widgetRect.y + widgetRect.height + layout.VerticalMargin + layout.VerticalMargin,
                              rect.width - 2 * layout.HorizontalMargin,
                              descriptionH);
        
        descLabel = new ULabel(descScrollArea.Viewport());
        descLabel.rect = widgetRect;
        descLabel.alignment = TextAnchor.UpperLeft;
        descLabel.Text = longDescription;
        descLabel.DisplayBorders = showBorders;
        descLabel.font = isc.FontMgr.LoadClosestFont("nevis", 24, false);
        
        
        string shortDescription = "Three beautiful vector illustrations perfect for your next school project!";
        
        descriptionH = layout.LabelHeight() * (shortDescription.Split('\n').Length + 1f);
        widgetRect = new Rect(widgetRect.x,
                              widgetRect.y + widgetRect.height,
                              widgetRect.width,
                              descriptionH);
        
        descLabel = new ULabel(descScrollArea.Viewport());
        descLabel.rect = widgetRect;
        descLabel.alignment = TextAnchor.UpperLeft;
        descLabel.Text = shortDescription;
        descLabel.DisplayBorders = showBorders;
        descLabel.font = isc.FontMgr.LoadClosestFont("nevis", 20, false);
            
        widgetRect = new Rect(widgetRect.x,
                              widgetRect.y + widgetRect.height,
                              widgetRect.width,
                              widgetRect.height);
        
        // Stretches the divider from its top to the bottom of the last description label.
        horizontalDivider.rect = new Rect(horizontalDivider.rect.x, horizontalDivider.rect.y,horizontalDivider.rect.width, descLabel.rect.y - horizontalDivider.rect.y + descLabel.rect.height);
        
  
        
        //******** Buy Button ********//
        if(!mPack.isUnlocked)
        {
            Vector2 buyButtonSize = new Vector2(64f,20f);
            whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
            widgetRect = layout.TopRightButtonRect(initRect);
            widgetRect = new Rect(widgetRect.x, widgetRect.y, widgetRect.width, layout.LabelHeight());
            
                // A 64x20 button, right-aligned inside the margin and centred vertically in the
                // title band; with the body starting at y = 60 the button sits at y = 20.
                widgetRect = new Rect(initRect.width - buyButtonSize.x - layout.HorizontalMargin, (descScrollArea.rect.y - buyButtonSize.y)/2, buyButtonSize.x, buyButtonSize.y);
                float borderSize = 1f;
                
                // A grey rect with a green rect drawn over it, inset 1 pixel on each side, so the
                // grey shows as a 1-pixel border; the field ends pointing at the green fill, which
                // OnBuyClicked recolors.
                buyImageWidget = new UImageWidget(this, whiteTexture);
                buyImageWidget.color = new Color(136f/255f,136f/255f,136f/255f,1);
                buyImageWidget.rect = widgetRect;
                
                buyImageWidget = new UImageWidget(this, whiteTexture);
                buyImageWidget.color = new Color(130f/255f,189f/255f,36f/255f,1);
                buyImageWidget.rect = new Rect(widgetRect.x + borderSize, widgetRect.y + borderSize, widgetRect.width - borderSize*2, widgetRect.height - borderSize*2);
                
                // A transparent button and the price label cover the same rect as the border, so a
                // tap anywhere on the visible button starts the purchase.
                buyBtn = new USkinLessButton(this);
                buyBtn.rect = widgetRect;
                buyBtn.OnClick += OnBuyClicked;
                
                ULabel buyLabel = new ULabel(this, string.Empty);
                buyLabel.rect = widgetRect;
                buyLabel.Text = pack.price;
                buyLabel.alignment = TextAnchor.MiddleCenter;
                buyLabel.font = isc.FontMgr.LoadClosestFont("nevis", 20, false);
            
                mPack.OnPackUnlocked += OnUnlock;
        }
        
    }
    
    /// <summary>
    /// Starts the pack's purchase and greys the button fill at once; the button itself is hidden
    /// later by OnUnlock when the pack reports the unlock.
    /// </summary>
    void OnBuyClicked()
    {
        mPack.Purchase();
        buyImageWidget.color = new Color(120f/255f,120f/255f,120f/255f,1);
    }
    
    /// <summary>
    /// Hides only the transparent button, so the border, fill and price label stay where they were
    /// drawn.
    /// </summary>
    void OnUnlock()
    {
        UnityGate.DebugLog("unlocked product "+ mPack.id);
        this.buyBtn.Visible = false;
    }
}

/// <summary>
/// Forwards one-finger drags to a scroll area, turning the finger's start point into top-down
/// screen coordinates and scrolling by vertical movement only.
/// </summary>
public class ScrollAreaFingerController : FingerEventsController
{
    UScrollArea mScrollArea;
    
    public ScrollAreaFingerController(UScrollArea area)
    {
        mScrollArea = area;
    }
    
    Vector2 startDragPos;
    
    public override void OnDragBegin (Vector2 fingerPos, Vector2 startPos)
    {
        // Flips y against the screen height; on a 768-pixel screen a start at y = 100 becomes 668.
        startDragPos = new Vector2(startPos.x,ScreenHelper.Height()-startPos.y);
        mScrollArea.OnDragBegin(startDragPos);
    }
    public override void OnDragMove (Vector2 fingerPos, Vector2 delta)
    {
        mScrollArea.Scroll(delta.y);
    }
    
    public override void OnDragEnd (Vector2 fingerPos)
    {
        mScrollArea.OnDragEnd();
    }
}


/// <summary>
/// Routes touch gestures in the story view: whether a character is selected decides if a gesture
/// goes to the character controller or the camera, and every camera change that it forwards is
/// followed by saving the story camera.
/// </summary>
public class StoryFingerController :
FingerEventsController
{
	private CharacterSelectionController characterInteractor;
	private OrbitCameraController cameraController;
    private GiraffeAppState mAppState;
    
	public StoryFingerController( GiraffeAppState isc )
	{
		mAppState = isc;
		characterInteractor = new CharacterSelectionController( isc );
		
		InitCameraControls();
	}
	
	
	
	//***************************
    //***** Camera Controls ****
    //***************************
    private void InitCameraControls()
	{
		// In 2D-only mode the camera controller is a GiraffeCameraControl stored in the
		// orbit-controller field; every camera except the main one is then attached to it.
		if (mAppState.TwoDimensionInteractionOnly)
		{
			cameraController = new GiraffeCameraControl();
		}
		else
		{
			cameraController = new OrbitCameraController();
		}
		
		foreach (var cam in Camera.allCameras)
		{
			if (cam != mAppState.GetMainCamera())
			{
				cameraController.AddGameObject (cam.gameObject);
			}
		}
	}
    
	
    //*******************************
    //****** Handling Events ********
    //*******************************
    
    
    private bool HasSelection()
	{
		return (mAppState.GetSelectedCharacter() != null);
	}
	
	/// <summary>
	/// Selection is updated from the tap point first, and the tap reaches the camera only if
	/// nothing is selected afterwards.
	/// </summary>
	public override void OnTap(Vector2 fingerPos)
	{
		characterInteractor.SelectCharacterAtScreenPos(fingerPos);
		if (!HasSelection())
		{
			cameraController.OnTap(fingerPos);
            mAppState.SaveStoryCamera();
		}
	}

	public override void OnSwipe( Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{
		if (HasSelection())
		{
			characterInteractor.OnSwipe(startPos, direction, velocity);
		}
		else
		{
			cameraController.OnSwipe(startPos, direction, velocity);
            mAppState.SaveStoryCamera();
		}
	}

	/// <summary>
	/// Drag start only updates the selection at the start point, so the following drag moves go to
	/// whichever side that selection leaves active.
	/// </summary>
	public override void OnDragBegin( Vector2 fingerPos, Vector2 startPos )
	{
		characterInteractor.SelectCharacterAtScreenPos( startPos );
	}

	public override void OnDragMove( Vector2 fingerPos, Vector2 delta )
	{
		if (HasSelection() )
		{
			characterInteractor.OnDragMove(fingerPos, delta);
		}
		else
		{
			cameraController.OnDragMove(fingerPos, delta);
            mAppState.SaveStoryCamera();
		}
	}
	
	/// <summary>
	/// Pinch start always reaches the camera controller, whatever the selection or mode.
	/// </summary>
	public override void OnPinchBegin (Vector2 fingerPos1, Vector2 fingerPos2)
	{
		cameraController.OnPinchBegin(fingerPos1, fingerPos2);
	}
	/// <summary>
	/// In 2D-only mode pinches go to the character controller whether or not a character is
	/// selected; in 3D they move the camera only without a selection and are dropped otherwise.
	/// </summary>
	public override void OnPinchMove (Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		if (mAppState.TwoDimensionInteractionOnly)
		{
			characterInteractor.OnPinchMove(fingerPos1, fingerPos2, delta);
		}
		else if (!HasSelection())
		{
			cameraController.OnPinchMove(fingerPos1, fingerPos2, delta);
            mAppState.SaveStoryCamera();
		}
	}

	/// <summary>
	/// Rotation never reaches the camera; it goes to the character controller when a character is
	/// selected or in 2D-only mode.
	/// </summary>
	public override void OnRotationMove (Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta)
	{
		if (HasSelection () || mAppState.TwoDimensionInteractionOnly )
		{
			characterInteractor.OnRotationMove(fingerPos1, fingerPos2, rotationAngleDelta);
		}
	}

	/// <summary>
	/// Two-finger swipes and drags move the camera only without a selection; with a character
	/// selected they are ignored.
	/// </summary>
	public override void OnTwoFingerSwipe( Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity )
	{
		if (!HasSelection())
		{
			cameraController.OnTwoFingerSwipe(startPos, direction, velocity);
            mAppState.SaveStoryCamera();
		}
	}
	
	public override void OnTwoFingerDragMove( Vector2 fingerPos, Vector2 delta )
	{
		if (!HasSelection())
		{
			cameraController.OnTwoFingerDragMove(fingerPos, delta);
            mAppState.SaveStoryCamera();
		}
	}
	
}
/// <summary>
/// Box label showing seconds with one decimal, counting up from Start or down from
/// CountDownStartTime; a negative startTime marks the timer as stopped, and Draw recomputes the
/// text every frame while it runs.
/// </summary>
public class TimerLabel : UBox
{
    float startTime;
    string timeStr = null;
    
    public bool CountDown { get; set; }
    public float CountDownStartTime { get; set; }
    
    public TimerLabel(UWidget parent) : base(parent)
    {
        // Marks the timer stopped, so Draw shows the text from ResetDisplay, which with a zero
        // start time is "00.0", until Start is called.
        Stop();
        CountDownStartTime = 0;
        CountDown = false;
        
        ResetDisplay();
        
        string folder = "UI/TimeBox/";
        this.CornerImage =  ResourceLocator.FindResource<Texture2D>(folder + "time-corner");
        this.HSideCorner =  ResourceLocator.FindResource<Texture2D>(folder + "time-top");
        this.VSideImage =  ResourceLocator.FindResource<Texture2D>(folder + "time-side");
        this.BGImage =  ResourceLocator.FindResource<Texture2D>(folder + "time-bg");
    }
    
    public void ResetDisplay()
    {
        timeStr = MakeTimeString(CountDownStartTime);
    }
    
    /// <summary>
    /// Records the current game time as the origin; Draw measures elapsed time from it.
    /// </summary>
    public void Start()
    {
        startTime = Time.time;
    }
    
    public void Stop()
    {
        startTime = -1;
    }
    
    
    protected override void Draw()
    {
        base.Draw();
        
        if (startTime >= 0)
        {
            // Elapsed seconds since Start; in count-down mode this is subtracted from
            // CountDownStartTime.
            float currentTimeF = Time.time - startTime;

            if (CountDown)
            {
                currentTimeF = CountDownStartTime - currentTimeF;
                
                // Remaining values at or below 0.034 display as zero, so the count-down ends at
                // "00.0" and never goes negative.
                if(currentTimeF <= 0.034)
                {
                    currentTimeF =0;
                }
            }
            
            // While stopped, this step is skipped and timeStr keeps the last value shown.
            timeStr = MakeTimeString(currentTimeF);        
        }

        GUI.Label(DrawingRect(), timeStr, GetSkin().box);
    }
    
    /// <summary>
    /// Truncates to whole seconds and then to tenths, padding seconds below ten with a zero; 7.38
    /// gives "07.3" and 12.95 gives "12.9", since casting to int cuts off rather than rounds.
    /// </summary>
    private string MakeTimeString(float currentTime)
    {
            string s;
            int seconds = (int)(currentTime);
            int fraction = (int)(((currentTime - seconds)) * 10);

            if (seconds < 10)
                s = string.Format("0{0}.", seconds);
            else
                s = string.Format("{0}.", seconds);
            s += string.Format("{0}", fraction);
            
            return s;
    }
}
