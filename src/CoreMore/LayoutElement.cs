/*
 * Shared enumerations for fields, layout, results, sorting and templates, spread over several
 * namespaces. Most rely on implicit numbering from zero in declared order. ResultCode uses
 * explicit numbers grouped by kind. The Class enum is bound to CssConverter, so its members
 * serialize as kebab-case class names instead of numbers.
 */
using CoreMore.Converters;
using CoreMore.Layout;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CoreMore
{
    /// <summary>
    /// Members run from 0 for Text to 24 for WindowDetail in declared order. Inserting a member
    /// mid-list renumbers every later one, shifting any value kept as a number.
    /// </summary>
    public enum FieldType
    {
        Text,
        Combobox,
        Date,
        DateTime,
        Checkbox,
        TextArea,
        Editor,
        Grid,
        Card,
        FileBase64,
        Image,
        File,
        Link,
        Audio,
        Address,
        Photos,
        Phone,
        List,
        Html,
        Files,

        Photo,
        Markdown,
        KeyFieldForViewFullList,
        RadioGroup,
        WindowDetail
    }
}

namespace CoreMore.Layout
{
    /// <summary>
    /// CssConverter writes each member by name: ContainerFluid gives "container-fluid",
    /// JustifyContentBetween gives "justify-content-between" and MtAuto gives "mt-auto". Renaming a
    /// member changes the emitted class, but reordering members does not. An undefined value such
    /// as 999 is written as "999".
    /// </summary>
    [JsonConverter(typeof(CssConverter))]
    public enum Class
    {
        ContainerFluid,
        DFlex,
        FlexRow,
        FlexRowReverse,
        FlexColumn,
        FlexColumnReverse,
        FlexNowrap,
        FlexWrap,
        JustifyContentStart,
        JustifyContentEnd,
        JustifyContentCenter,
        JustifyContentBetween,
        JustifyContentAround,
        AlignItemsStart,
        AlignItemsEnd,
        AlignItemsCenter,
        AlignItemsBaseline,
        AlignItemsStretch,
        AlignSelfStart,
        AlignSelfEnd,
        AlignSelfCenter,
        AlignSelfBaseline,
        AlignSelfStretch,
        AlignContentStart,
        AlignContentEnd,
        AlignContentCenter,
        AlignContentAround,
        AlignContentStretch,
        /// <summary>
        /// A digit after a letter gets a hyphen, so Order10 becomes "order-10".
        /// </summary>
        Order0,
        Order1,
        Order2,
        Order3,
        Order4,
        Order5,
        Order6,
        Order7,
        Order8,
        Order9,
        Order10,
        Order11,
        Order12,
        Row,
        Col1,
        Col2,
        Col3,
        Col4,
        Col5,
        Col6,
        Col7,
        Col8,
        Col9,
        Col10,
        Col11,
        Col12,
        /// <summary>
        /// ColSm has no digit and becomes "col-sm", while ColSm4 becomes "col-sm-4".
        /// </summary>
        ColSm,
        ColSm1,
        ColSm2,
        ColSm3,
        ColSm4,
        ColSm5,
        ColSm6,
        ColSm7,
        ColSm8,
        ColSm9,
        ColSm10,
        ColSm11,
        ColSm12,
        ColMd1,
        ColMd2,
        ColMd3,
        ColMd4,
        ColMd5,
        ColMd6,
        ColMd7,
        ColMd8,
        ColMd9,
        ColMd10,
        ColMd11,
        ColMd12,
        ColLg1,
        ColLg2,
        ColLg3,
        ColLg4,
        ColLg5,
        ColLg6,
        ColLg7,
        ColLg8,
        ColLg9,
        ColLg10,
        ColLg11,
        ColLg12,
        ColXl1,
        ColXl2,
        ColXl3,
        ColXl4,
        ColXl5,
        ColXl6,
        ColXl7,
        ColXl8,
        ColXl9,
        ColXl10,
        ColXl11,
        ColXl12,
        /// <summary>
        /// Font-size members map the same way, so Fs12 becomes "fs-12".
        /// </summary>
        Fs12,
        Fs13,
        Fs14,
        Fs15,
        Fs16,
        Fs17,
        Fs18,
        Fs20,
        Fs21,
        Fs22,
        Fs24,
        Fs26,
        Fs28,
        Fs30,
        Fs34,
        Fs35,
        Fs38,
        Fs40,
        Fs45,
        Fs48,
        FcPrimary,
        FcLight,
        FcLighter,
        FcGray,
        FcOrange,
        FcGreen,
        FcWhite,
        FcRed,
        FfPrimary,
        FfPrimaryBold,
        FfSecondary,
        FfLight,
        MtAuto,
        MrAuto,
        MbAuto,
        MlAuto,
        Mt1,
        Mt2,
        Mt3,
        Mt4,
        Mt5,
        Mr1,
        Mr2,
        Mr3,
        Mr4,
        Mr5,
        Mb1,
        Mb2,
        Mb3,
        Mb4,
        Mb5,
        Ml1,
        Ml2,
        Ml3,
        Ml4,
        Ml5,
        /// <summary>
        /// Single-letter prefixes still split before the digit: P1 becomes "p-1" and Pt3 becomes
        /// "pt-3".
        /// </summary>
        P1,
        P2,
        P3,
        P4,
        P5,
        Pt1,
        Pt2,
        Pt3,
        Pt4,
        Pt5,
        Pr1,
        Pr2,
        Pr3,
        Pr4,
        Pr5,
        Pb1,
        Pb2,
        Pb3,
        Pb4,
        Pb5,
        Pl1,
        Pl2,
        Pl3,
        Pl4,
        Pl5,
        /// <summary>
        /// Multi-word members split at each capital, so DashedLink becomes "dashed-link".
        /// </summary>
        DashedLink,
        BlueLink,
        RedLink,
        BlackLink,
        WhiteLink,
        OrangeLink,
        GrayLink,
        FilterGroup,
        FilterItem
    }

    /// <summary>
    /// All is zero and therefore the default; the sizes follow from Small upward.
    /// </summary>
    public enum DeviceType
    {
        All,
        Small,
        Medium,
        Large,
        ExtraLarge
    }
}

namespace CoreMore
{
    /// <summary>
    /// Explicit numbers keep each code stable whatever the member order. Per the inline comments,
    /// 101 to 502 are technical codes, the 600s are database codes and the 900s are business codes.
    /// No member equals zero, so default(ResultCode) is not a named value; ExecuteActionResult
    /// starts at Success, 200.
    /// </summary>
    public enum ResultCode
    {
        //Техническое
        ErrorAdded = 101,
        Success = 200,
        NotFound = 404,
        InternalError = 500,
        ErrorConverting = 501,
        ErrorFilterField = 502,


        //БД
        ConcurrencyInvalid = 600,
        AlreadyExist = 601,

        //Бизнес
        Validate = 900,
        ErrorSortField = 901,
        ErrorGetAfterAdded = 902,
        ActionNotFound = 903,
        UseSetState = 904,
        AlreadyExecuted = 905

    }

    /// <summary>
    /// Asc is zero, so a default sort is ascending.
    /// </summary>
    public enum SortType
    {
        Asc,
        Desc,
    }
}

namespace CoreMore.Layout
{
    /// <summary>
    /// Field is zero and therefore the default child kind.
    /// </summary>
    public enum ChildType
    {
        Field,
        Grid,
        Childs,
        Filter
    }

    /// <summary>
    /// Detail is zero and therefore the default layout kind.
    /// </summary>
    public enum LayoutType
    {
        Detail,
        Grid,
        Card
    }
}

namespace CoreMore.TemplateData
{
    /// <summary>
    /// Тип сущности сгенерированного пДФ
    /// </summary>
    public enum OutputType
    {
        /// <summary>
        /// Text is zero, so it is the default output kind.
        /// </summary>
        Text,
        Pdf
    }

    /// <summary>
    /// Тип сущности генерации шаблона
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Inside CoreMore.TemplateData this enum hides System.Type, so code there must write
        /// System.Type to mean the reflection type.
        /// </summary>
        Line,
        Editor
    }

}
