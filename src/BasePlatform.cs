/*
 * Base for a platform layer: it holds the user fields and login flags, while each tracking,
 * sharing, web view and sign-in hook does nothing here (CreateWeb returns null). A subclass
 * overrides only what its platform offers.
 */
using UnityEngine;

/// <summary>
/// The platform layer that Lua calls: Lua sets the user fields and polls the login flags.
/// </summary>
public class BasePlatform
{
    public string _uid;
    public string _role;
    public string _server;
    public string _done_info;
    /// <summary>
    /// Nothing in this class sets the login flags.
    /// </summary>
    public bool _is_doing;
    public bool _is_done_succ;

    public virtual void TrackRegistration() { }
    public virtual void TrackPushToken(string p_device_push_token) { }
    public virtual void TrackLogin() { }
    public virtual void TrackLoadResource() { }
    public virtual void TrackADView() { }
    public virtual void Share(string p_title, string p_image_url, string p_desc) { }
    public virtual Component CreateWeb(string p_url, RectTransform p_rect) { return null; }
    public virtual void CloseWeb() { }
    public virtual void TrackPurchase(string p_receipt_or_item_sku, string p_transactionId_or_item_token, string p_productId_or_developer_payload, float p_price, string p_currency) { }
    public virtual void LoginFacebook(bool p_change) { }
    public virtual void LoginGoogle(bool p_change) { }
}
