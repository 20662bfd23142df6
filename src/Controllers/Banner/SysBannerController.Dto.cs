/*
 * Carries banner fields between requests and the SysBanner entity. CopyPropertiesTo writes each of
 * the eight fields into an existing entity through InputUtility.GetInputValue, passing the
 * incoming value together with the entity's current one. CopyPropertiesFrom copies the entity's
 * values back unchanged. Both methods return the DTO itself, so calls can be chained.
 */
using Sysato.AspNetCore.Utility;
using Sysato.Module.Sys.Domain;
using Sysato.ObjectMapping;

namespace Sysato.Module.Sys.Api.Controllers.Banner;

[TypeMapping(TargetType = typeof(SysBanner))]
public class SysBannerDto
{
    public string Label { get; set; }

    public string ImageUrl { get; set; }

    public string Desc { get; set; }

    public string SortIndex { get; set; }

    public int BannerScope { get; set; }

    public string Href { get; set; }

    public int? HrefType { get; set; }

    public int Status { get; set; }

    public SysBannerDto CopyPropertiesTo(SysBanner target)
    {
        target.Label = InputUtility.GetInputValue(Label, target.Label);
        target.ImageUrl = InputUtility.GetInputValue(ImageUrl, target.ImageUrl);
        target.Desc = InputUtility.GetInputValue(Desc, target.Desc);
        target.SortIndex = InputUtility.GetInputValue(SortIndex, target.SortIndex);
        target.BannerScope = InputUtility.GetInputValue(BannerScope, target.BannerScope);
        target.Href = InputUtility.GetInputValue(Href, target.Href);
        target.HrefType = InputUtility.GetInputValue(HrefType, target.HrefType);
        target.Status = InputUtility.GetInputValue(Status, target.Status);

        return this;
    }

    /// <summary>
    /// Plain assignment with no GetInputValue step, so null entity values reach the DTO as null.
    /// </summary>
    public SysBannerDto CopyPropertiesFrom(SysBanner target)
    {
        Label = target.Label;
        ImageUrl = target.ImageUrl;
        Desc = target.Desc;
        SortIndex = target.SortIndex;
        BannerScope = target.BannerScope;
        Href = target.Href;
        HrefType = target.HrefType;
        Status = target.Status;

        return this;
    }
}

/// <summary>
/// Request body type with no members; it carries no filter values.
/// </summary>
public class SysBannerSelectListInput
{
}
