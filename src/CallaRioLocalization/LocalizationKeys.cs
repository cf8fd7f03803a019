/*
 * Holds the string keys used to look up localized UI text, as compile-time constants grouped into
 * regions by screen or feature. Every key but one is written as nameof of its own field, so the
 * key string equals the field name, and renaming a field renames the key that resource entries
 * must match. CheckListBoxTitle is the one exception: its key is a literal that differs from its
 * field name. The class is static and internal with only const fields, so it has no state and
 * needs no call order. The trailing notes record the source text each key stands for, including
 * any {0} or {1} format slots.
 */
namespace CallaRioLocalization;

/// <summary>
/// 本地化资源键名常量字段，逐渐替换全部硬编码中文文本
/// </summary>
internal static class LocalizationKeys
{
    #region 软件更新

    /// <summary>
    /// Update keys start here. Because each value comes from nameof, the key changes with the field
    /// name. Any rename must be repeated in every resource file, or entries stored under the old
    /// name stop matching this key.
    /// </summary>
    public const string UpdateInstallFailed = nameof(UpdateInstallFailed);//安装新版本失败
    /// <summary>
    /// The noted text covers reading or saving user preferences in general, so the key is not
    /// limited to update settings even though it sits in this region.
    /// </summary>
    public const string ErrorPreferences = nameof(ErrorPreferences);//读取或保存用户偏好设置时失败
    public const string SoftwareUpdates = nameof(SoftwareUpdates);//软件更新
    public const string UpdateAutoCheck = nameof(UpdateAutoCheck);//启动时自动检查更新
    public const string UpdateIgnoreVersion = nameof(UpdateIgnoreVersion);//暂时忽略此版本
    public const string UpdateCheckNow = nameof(UpdateCheckNow);//检查更新
    public const string UpdateLater = nameof(UpdateLater);//稍后
    public const string UpdateDownload = nameof(UpdateDownload);//下载更新
    /// <summary>
    /// The noted text has one slot, {0}, which takes the running version. For example, a value of
    /// 1.2.0 is shown in place of {0}.
    /// </summary>
    public const string UpdateCurrentVersion = nameof(UpdateCurrentVersion);//当前版本：{0}
    public const string UpdateNotConfigured = nameof(UpdateNotConfigured);//当前构建尚未配置更新地址，请配置UpdateServiceUrl后再检查更新。
    /// <summary>
    /// The noted text has two slots in a fixed order: {0} is the newly found version and {1} is the
    /// current one. The \n splits the message onto two lines. Swapping the arguments would show the
    /// versions under the wrong labels.
    /// </summary>
    public const string UpdateAvailable = nameof(UpdateAvailable);//发现新版本：{0}\n当前版本：{1}
    public const string UpdateChecking = nameof(UpdateChecking);//正在检查更新...
    public const string UpdateLatest = nameof(UpdateLatest);//当前已经是最新版本：{0}
    /// <summary>
    /// The noted text is the same as CommonCancel, but the two are separate keys. Each can be
    /// translated on its own, and merging them would change which resource entry existing callers
    /// read.
    /// </summary>
    public const string UpdateCancelled = nameof(UpdateCancelled);//取消
    /// <summary>
    /// The noted text carries {0} after a colon, so the caller supplies the failure detail as the
    /// single argument.
    /// </summary>
    public const string UpdateCheckFailed = nameof(UpdateCheckFailed);//检查更新失败：{0}
    /// <summary>
    /// The noted text already ends with a percent sign after {0}, so the caller passes only the
    /// number. For example, 42 yields a message ending in "42%".
    /// </summary>
    public const string UpdateDownloading = nameof(UpdateDownloading);//正在下载更新包 {0}%
    /// <summary>
    /// The noted text holds no format slot and is split into two lines by \n: a status line, then
    /// the question that asks the user to exit and install.
    /// </summary>
    public const string UpdateReady = nameof(UpdateReady);//新版本安装包已下载完成。\n是否退出当前程序并开始安装？
    /// <summary>
    /// One slot, {0}, takes the detail of why downloading or starting the installer failed.
    /// </summary>
    public const string UpdateDownloadFailed = nameof(UpdateDownloadFailed);//下载或启动安装包失败：{0}
    public const string UpdateExitInstall = nameof(UpdateExitInstall);//退出并安装
    public const string UpdateInstallPrompt = nameof(UpdateInstallPrompt);//安装提示

    #endregion

    #region 启动载入

    /// <summary>
    /// 启动载入解析模板阶段 {0} 模板名称
    /// </summary>
    public const string StartupLoadingTemplate = nameof(StartupLoadingTemplate);//正在解析模板 {0}...
    /// <summary>
    /// Progress texts for the startup window. Each is a plain message without slots, unlike
    /// StartupLoadingTemplate above, which takes a template name.
    /// </summary>
    public const string StartupGeneratingPreview = nameof(StartupGeneratingPreview);//正在生成预览...
    public const string StartupFinishingTask = nameof(StartupFinishingTask);//正在完成启动任务...
    public const string StartupClosing = nameof(StartupClosing);//正在关闭启动窗口...
    /// <summary>
    /// The short noted text suggests this key serves as a heading rather than as a full error
    /// message.
    /// </summary>
    public const string ErrorStartup = nameof(ErrorStartup);//启动失败

    #endregion

    #region 报告预览模块

    /// <summary>
    /// One slot, {0}, receives the name of the node highlighted in the preview.
    /// </summary>
    public const string PreviewNodeHighlight = nameof(PreviewNodeHighlight);//节点：{0}

    #endregion

    #region 报告模板编辑模块

    /// <summary>
    /// SectionDeleteConfirmation is the title, and SectionDeleteImpact is the body with two slots.
    /// {0} takes the count of nodes removed and {1} their names. For example, 3 and a list of three
    /// names fills both slots.
    /// </summary>
    public const string SectionDeleteConfirmation = nameof(SectionDeleteConfirmation);//确认删除
    public const string SectionDeleteImpact = nameof(SectionDeleteImpact);//该操作会删除 {0} 个节点：{1}
    /// <summary>
    /// The fifty-second limit is written into the noted text itself. This key carries no number, so
    /// a different limit would also need the resource text changed.
    /// </summary>
    public const string InfoExtractionTimeout = nameof(InfoExtractionTimeout);//已超过50秒，自动停止信息提取。
    /// <summary>
    /// Axis labels. Each noted text pairs a quantity with its usual symbol, such as t for time, F
    /// for load and s for displacement. The extensometer label has no symbol.
    /// </summary>
    public const string AxisTime = nameof(AxisTime);//时间t
    public const string AxisLoad = nameof(AxisLoad);//载荷F
    public const string AxisDisplacement = nameof(AxisDisplacement);//位移s
    public const string AxisExtensometer = nameof(AxisExtensometer);//引伸计位移
    /// <summary>
    /// Three dialog titles for error, warning and information prompts. They are kept apart from the
    /// Error and Info message keys below, which supply the message body.
    /// </summary>
    public const string PromptErrorTitle = nameof(PromptErrorTitle);//错误
    public const string PromptWarningTitle = nameof(PromptWarningTitle);//警告
    public const string PromptInfoTitle = nameof(PromptInfoTitle);//提示
    /// <summary>
    /// Error message keys. None of their noted texts carries a slot, so any exception detail is
    /// shown alongside them rather than formatted into them.
    /// </summary>
    public const string ErrorOpenDatabase = nameof(ErrorOpenDatabase);//无法打开数据库
    public const string ErrorLoadConfig = nameof(ErrorLoadConfig);//读取配置失败
    public const string ErrorLoadDatabase = nameof(ErrorLoadDatabase);//读取数据库失败
    public const string ErrorLoadTestProject = nameof(ErrorLoadTestProject);//读取测试工程失败
    public const string ErrorActionFailed = nameof(ErrorActionFailed);//操作失败
    public const string ErrorSaveFieldProfile = nameof(ErrorSaveFieldProfile);//保存显示配置失败
    public const string ErrorLogoUpdate = nameof(ErrorLogoUpdate);//Logo更新失败
    public const string ErrorLoadReportCurves = nameof(ErrorLoadReportCurves);//读取报告曲线失败
    public const string ErrorWordExport = nameof(ErrorWordExport);//导出失败
    public const string ErrorTemplateEdit = nameof(ErrorTemplateEdit);//模板编辑失败
    public const string ErrorTemplateDelete = nameof(ErrorTemplateDelete);//删除失败
    public const string ErrorApplyTemplate = nameof(ErrorApplyTemplate);//应用模板失败
    public const string ErrorReloadTemplate = nameof(ErrorReloadTemplate);//加载新模板失败
    public const string ErrorLoadSamples = nameof(ErrorLoadSamples);//读取试样失败
    public const string ErrorLaunchNewWindow = nameof(ErrorLaunchNewWindow);//打开新程序失败
    public const string ErrorTemplateSave = nameof(ErrorTemplateSave);//保存模板失败
    /// <summary>
    /// Only this error names its target, the template JSON file. That sets it apart from the
    /// broader ErrorTemplateSave just above.
    /// </summary>
    public const string ErrorWriteJsonFailed = nameof(ErrorWriteJsonFailed);//无法写入模板JSON文件  
    public const string ErrorSwitchLanguage = nameof(ErrorSwitchLanguage);//语言切换失败
    /// <summary>
    /// Three near-identical prompts about a missing database stay as distinct keys. Each can then
    /// be worded for its own context: a bare prompt, one that names printing and export, and one
    /// that asks to load before acting.
    /// </summary>
    public const string InfoSelectDatabaseFirst = nameof(InfoSelectDatabaseFirst);//请先选择数据库。
    public const string InfoSelectDatabaseFirstAction = nameof(InfoSelectDatabaseFirstAction);//请先选择数据库，再执行打印/导出等操作。
    public const string InfoLoadDatabaseBeforeAction = nameof(InfoLoadDatabaseBeforeAction);//请先加载数据库后再操作。
    public const string InfoSelectAxis = nameof(InfoSelectAxis);//请至少选择一个坐标轴。
    /// <summary>
    /// One slot, {0}, takes the name of the generated Word file, and the noted text places it
    /// inside quotation marks.
    /// </summary>
    public const string InfoWordExportSuccess = nameof(InfoWordExportSuccess);//“{0}”已生成，允许时将于完成后打开。
    public const string InfoSelectTemplateToEdit = nameof(InfoSelectTemplateToEdit);//请先在选择器中选择模板
    public const string InfoTemplateNotFound = nameof(InfoTemplateNotFound);//未找到要编辑的模板。
    public const string InfoTemplateNameRequired = nameof(InfoTemplateNameRequired);//模板名称不能为空
    /// <summary>
    /// One slot, {0}, receives the duplicated template name. The noted text limits the clash to the
    /// current category.
    /// </summary>
    public const string InfoTemplateNameDuplicate = nameof(InfoTemplateNameDuplicate);//当前类别下已存在名称为“{0}”的模板
    public const string InfoTemplateUpdated = nameof(InfoTemplateUpdated);//模板信息已更新
    /// <summary>
    /// The two no-text-parameter messages differ in scope: the first speaks of the current
    /// category, the second of the current CTD.
    /// </summary>
    public const string InfoNoTextParameters = nameof(InfoNoTextParameters);//当前类别下没有文本型参数
    public const string InfoNoTextParametersAvailable = nameof(InfoNoTextParametersAvailable);//当前 CTD 中没有可添加的文本型参数
    public const string InfoSelectTemplateToDelete = nameof(InfoSelectTemplateToDelete);//请选择一个模板
    /// <summary>
    /// ConfirmDeleteTemplate and InfoTemplateDeleted each take the template name as {0}. One asks
    /// before removal and the other reports after it.
    /// </summary>
    public const string ConfirmDeleteTemplate = nameof(ConfirmDeleteTemplate);//确定要删除模板 “{0}” 吗？
    public const string InfoTemplateDeleted = nameof(InfoTemplateDeleted);//已从模板配置中删除 “{0}”。
    public const string InfoNoSamples = nameof(InfoNoSamples);//无试样数据
    public const string InfoTemplateSaved = nameof(InfoTemplateSaved);//模板配置已保存。
    /// <summary>
    /// Two display lines, each with one slot, {0}, for the template's standard and type
    /// respectively.
    /// </summary>
    public const string InfoTemplateStd = nameof(InfoTemplateStd);//标准：{0}
    public const string InfoTemplateType = nameof(InfoTemplateType);//类型：{0}
    
    #endregion

    #region 报告模板编辑模块-TemplateEditGallery

    /// <summary>
    /// Labels for the template gallery: the two action buttons, the default name given to a new
    /// template, and the fields of the save dialog.
    /// </summary>
    public const string ActionAddTextParameter = nameof(ActionAddTextParameter);//添加文本参数
    public const string ActionSaveTemplate = nameof(ActionSaveTemplate);//保存模板
    public const string TemplateDefaultName = nameof(TemplateDefaultName);//新试验模板
    public const string TemplateSaveTitle = nameof(TemplateSaveTitle);//保存为模板
    /// <summary>
    /// The same save dialog uses TemplateSaveTitle when creating a template and this title when
    /// editing an existing one's details.
    /// </summary>
    public const string TemplateSaveEditTitle = nameof(TemplateSaveEditTitle);//编辑模板信息
    public const string TemplateSaveNameLabel = nameof(TemplateSaveNameLabel);//模板名称
    public const string TemplateSaveStandardLabel = nameof(TemplateSaveStandardLabel);//标准名称
    public const string TemplateSaveStandardCodeLabel = nameof(TemplateSaveStandardCodeLabel);//标准代号
    public const string TemplateSaveDescriptionLabel = nameof(TemplateSaveDescriptionLabel);//模板简介
    /// <summary>
    /// Both checkbox texts take a name in {0}. The second opens with a conjunction, so it reads as
    /// a follow-on to the first rather than a standalone sentence.
    /// </summary>
    public const string TemplateSaveDefaultCheck = nameof(TemplateSaveDefaultCheck);//设为“{0}”的默认模板
    public const string TemplateSaveTypeDefaultCheck = nameof(TemplateSaveTypeDefaultCheck);//并设为“{0}”的默认模板
    /// <summary>
    /// Names of the three test kinds a template standard can belong to: tension, compression and
    /// bend.
    /// </summary>
    public const string TemplateStandardTension = nameof(TemplateStandardTension);//拉伸试验
    public const string TemplateStandardCompression = nameof(TemplateStandardCompression);//压缩试验
    public const string TemplateStandardBend = nameof(TemplateStandardBend);//弯曲试验

    #endregion

    #region 报告模板编辑模块-组件编辑弹窗

    /// <summary>
    /// 通用 确定 / 取消 / 关闭 / 启用 / 浏览 / 编辑 / 删除 / 上移 / 下移
    /// </summary>
    public const string CommonOk = nameof(CommonOk);//确定
    /// <summary>
    /// General button captions shared across the component editor dialogs, kept apart from
    /// feature-specific keys that may share the same text.
    /// </summary>
    public const string CommonCancel = nameof(CommonCancel);//取消
    public const string CommonClose = nameof(CommonClose);//关闭
    public const string CommonEnable = nameof(CommonEnable);//启用
    /// <summary>
    /// The noted text ends with an ellipsis, the usual sign that the button opens a further dialog.
    /// </summary>
    public const string CommonBrowse = nameof(CommonBrowse);//浏览…
    public const string CommonEdit = nameof(CommonEdit);//编辑
    public const string CommonDelete = nameof(CommonDelete);//删除
    public const string CommonMoveUp = nameof(CommonMoveUp);//上移
    public const string CommonMoveDown = nameof(CommonMoveDown);//下移

    /// <summary>
    /// 章节/容器/通用 字段编辑器
    /// </summary>
    public const string SectionAddContainer = nameof(SectionAddContainer);//+ 添加容器
    /// <summary>
    /// The noted text is a fixed message without slots.
    /// </summary>
    public const string SectionEmpty = nameof(SectionEmpty);//真的真的不能编辑了。
    /// <summary>
    /// One slot, {0}, takes the component's name for the editor title.
    /// </summary>
    public const string SectionEditTitle = nameof(SectionEditTitle);//编辑组件：{0}
    public const string SectionName = nameof(SectionName);//名称
    public const string SectionType = nameof(SectionType);//类型
    /// <summary>
    /// Label for the field that shows a component's raw data as JSON. SectionDataMustBeJsonObject
    /// further down covers input that is not a JSON object.
    /// </summary>
    public const string SectionDataJson = nameof(SectionDataJson);//数据（JSON）
    /// <summary>
    /// The two help texts explain the switches labelled by SectionTitleVisibility and
    /// SectionContentVisibility. Turning off the title hides only the heading when the report is
    /// built, while turning off the content hides the whole component, heading included.
    /// </summary>
    public const string SectionTitleHidden = nameof(SectionTitleHidden);//关闭此开关后，该组件在编译报告时不会输出标题。
    public const string SectionContentHidden = nameof(SectionContentHidden);//关闭此开关后，该组件在编译报告时会整体隐藏，不会输出标题，也不会输出表格、曲线或统计内容。
    /// <summary>
    /// In the noted menu texts, the letter after &amp; marks the menu access key, as in Windows
    /// menu captions. The four items use distinct letters: u, s, r and h.
    /// </summary>
    public const string SectionAddChild = nameof(SectionAddChild);//添加子组件(&u)
    public const string SectionAddSibling = nameof(SectionAddSibling);//添加同级组件(&s)
    public const string SectionRename = nameof(SectionRename);//重命名(&r)
    public const string SectionToggleHeader = nameof(SectionToggleHeader);//章节的标题显示开关(&h)
    public const string SectionEditDate = nameof(SectionEditDate);//编辑日期
    public const string SectionTitleVisibility = nameof(SectionTitleVisibility);//标题显示开关
    public const string SectionContentVisibility = nameof(SectionContentVisibility);//组件内容显示开关

    /// <summary>
    /// 节点名称常量
    /// </summary>
    public const string SectionNodeRoot = nameof(SectionNodeRoot);//{0} 报告结构
    /// <summary>
    /// Display names for the fixed top-level nodes of the report structure tree, followed by names
    /// for the item kinds that sit inside each container.
    /// </summary>
    public const string SectionNodePageSettings = nameof(SectionNodePageSettings);//页面设置
    public const string SectionNodeHeader = nameof(SectionNodeHeader);//页眉设置
    public const string SectionNodeReportTitle = nameof(SectionNodeReportTitle);//报告标题
    public const string SectionNodeInfoSection = nameof(SectionNodeInfoSection);//信息块主区块
    public const string SectionNodeDetailTable = nameof(SectionNodeDetailTable);//明细参数表主区块
    public const string SectionNodeSummaryTable = nameof(SectionNodeSummaryTable);//统计参数表主区块
    public const string SectionNodePlotSection = nameof(SectionNodePlotSection);//图像容器主区块
    public const string SectionNodeImageSection = nameof(SectionNodeImageSection);//图片容器主区块
    public const string SectionNodeSignatureSection = nameof(SectionNodeSignatureSection);//签字容器主区块
    public const string SectionNodeFooter = nameof(SectionNodeFooter);//页脚设置
    public const string SectionNodeNoteSection = nameof(SectionNodeNoteSection);//备注容器主区块
    public const string SectionNodeInfoField = nameof(SectionNodeInfoField);//信息字段定义
    public const string SectionNodeDetailColumn = nameof(SectionNodeDetailColumn);//明细表参数字段定义
    public const string SectionNodeSummaryItem = nameof(SectionNodeSummaryItem);//统计表统计项
    public const string SectionNodePlotSeries = nameof(SectionNodePlotSeries);//绘图系列
    public const string SectionNodeImageItem = nameof(SectionNodeImageItem);//报告图片项
    public const string SectionNodeSignatureItem = nameof(SectionNodeSignatureItem);//签字项
    public const string SectionNodeFooterItem = nameof(SectionNodeFooterItem);//页脚文本项
    public const string SectionNodeNoteItem = nameof(SectionNodeNoteItem);//备注项
    /// <summary>
    /// The generic node name has two slots joined by a middle dot, {0} and {1}. It is used for
    /// nodes that have no dedicated key above.
    /// </summary>
    public const string SectionNodeGeneric = nameof(SectionNodeGeneric);//{0} · {1}
    /// <summary>
    /// Both messages stand in for an editor that has nothing to show: the first when the CTD has no
    /// configurable parameters, the second when it has no numeric parameters to run statistics on.
    /// </summary>
    public const string SectionParameterTransferUnavailable = nameof(SectionParameterTransferUnavailable);//当前 CTD 中没有可配置的参数。
    public const string SectionStatisticsEditorUnavailable = nameof(SectionStatisticsEditorUnavailable);//当前 CTD 没有可统计的数值参数。

    /// <summary>
    /// 报告图片
    /// </summary>
    public const string ImageItemTitle = nameof(ImageItemTitle);
    /// <summary>
    /// Image item keys have no noted text here, so their wording, and any slots, can only be read
    /// from the resource entries.
    /// </summary>
    public const string ImageItemPath = nameof(ImageItemPath);
    public const string ImageItemInfo = nameof(ImageItemInfo);
    public const string ImageItemWidth = nameof(ImageItemWidth);
    public const string ImageItemHeight = nameof(ImageItemHeight);
    public const string ImageItemFitMode = nameof(ImageItemFitMode);
    public const string ImageItemCaption = nameof(ImageItemCaption);
    public const string ImageItemCaptionVisible = nameof(ImageItemCaptionVisible);

    /// <summary>
    /// 页脚
    /// </summary>
    public const string FooterSettings = nameof(FooterSettings);
    /// <summary>
    /// Footer keys. PrintDialogAlignment and the three alignment values are grouped here, with
    /// center, left and right as the noted choices.
    /// </summary>
    public const string FooterStyle = nameof(FooterStyle);
    public const string FooterPageNumber = nameof(FooterPageNumber);
    public const string FooterCustomText = nameof(FooterCustomText);
    public const string FooterTextWithPageNumber = nameof(FooterTextWithPageNumber);
    public const string PrintDialogAlignment = nameof(PrintDialogAlignment);//对齐方式
    public const string AlignmentCenter = nameof(AlignmentCenter);//居中
    public const string AlignmentLeft = nameof(AlignmentLeft);//居左
    public const string AlignmentRight = nameof(AlignmentRight);//居右

    /// <summary>
    /// 图片模式
    /// </summary>
    public const string ImageFitProportional = nameof(ImageFitProportional);
    /// <summary>
    /// The three fit modes are proportional, fit to width and original size. The two format-named
    /// keys in this group have no noted text, so callers must match the slots found in the resource
    /// text.
    /// </summary>
    public const string ImageFitWidth = nameof(ImageFitWidth);
    public const string ImageFitOriginal = nameof(ImageFitOriginal);
    public const string ImageThumbnailPreview = nameof(ImageThumbnailPreview);
    public const string ImageOriginalSizeNotSelected = nameof(ImageOriginalSizeNotSelected);
    public const string ImageOriginalSizeReadFailed = nameof(ImageOriginalSizeReadFailed);
    public const string ImageCaptionHidden = nameof(ImageCaptionHidden);
    public const string ImageSelectDialogTitle = nameof(ImageSelectDialogTitle);
    public const string ImageFilesFilter = nameof(ImageFilesFilter);
    public const string ImageOriginalSizeFormat = nameof(ImageOriginalSizeFormat);
    public const string ImageCaptionEmptyHidden = nameof(ImageCaptionEmptyHidden);
    public const string ImageCaptionTextFormat = nameof(ImageCaptionTextFormat);

    /// <summary>
    /// 报告Logo
    /// </summary>
    public const string HeaderSelectLogoTitle = nameof(HeaderSelectLogoTitle);
    /// <summary>
    /// Keys for choosing, showing and deleting the header logo. Failures are reported through
    /// ErrorLogoUpdate in the editing region.
    /// </summary>
    public const string HeaderLogoVisibility = nameof(HeaderLogoVisibility);
    public const string HeaderDeleteLogo = nameof(HeaderDeleteLogo);

    /// <summary>
    /// 签名组件
    /// </summary>
    public const string SignatureSection = nameof(SignatureSection);
    /// <summary>
    /// Signature component keys. The two person keys label two separate signer slots, and
    /// SignatureShowLines labels the option for drawing the signature lines.
    /// </summary>
    public const string SignatureShowLines = nameof(SignatureShowLines);
    public const string SignaturePerson1 = nameof(SignaturePerson1);
    public const string SignaturePerson2 = nameof(SignaturePerson2);

    /// <summary>
    /// 备注组件
    /// </summary>
    public const string NoteSection = nameof(NoteSection);
    /// <summary>
    /// Note component keys. NotePlainText and NoteRichText name the two content modes chosen under
    /// NoteMode.
    /// </summary>
    public const string NoteTitle = nameof(NoteTitle);
    public const string NoteMode = nameof(NoteMode);
    public const string NoteContent = nameof(NoteContent);
    public const string NotePlainText = nameof(NotePlainText);
    public const string NoteRichText = nameof(NoteRichText);
    /// <summary>
    /// Guided-tour steps for the structure editor. Every step uses a Title key and a Content key
    /// with the same stem, so adding a step means adding both.
    /// </summary>
    public const string TourStepSectionTreeTitle = nameof(TourStepSectionTreeTitle);
    public const string TourStepSectionTreeContent = nameof(TourStepSectionTreeContent);
    public const string TourStepAddContainerTitle = nameof(TourStepAddContainerTitle);
    public const string TourStepAddContainerContent = nameof(TourStepAddContainerContent);
    public const string TourStepSectionEditTitle = nameof(TourStepSectionEditTitle);
    public const string TourStepSectionEditContent = nameof(TourStepSectionEditContent);
    public const string TourStepSectionDeleteTitle = nameof(TourStepSectionDeleteTitle);
    public const string TourStepSectionDeleteContent = nameof(TourStepSectionDeleteContent);
    public const string TourStepSectionOrderTitle = nameof(TourStepSectionOrderTitle);
    public const string TourStepSectionOrderContent = nameof(TourStepSectionOrderContent);
    public const string TourStepImageSectionTitle = nameof(TourStepImageSectionTitle);
    public const string TourStepImageSectionContent = nameof(TourStepImageSectionContent);
    public const string TourStepNoteSectionTitle = nameof(TourStepNoteSectionTitle);
    public const string TourStepNoteSectionContent = nameof(TourStepNoteSectionContent);
    public const string TourStepSignatureSectionTitle = nameof(TourStepSignatureSectionTitle);
    public const string TourStepSignatureSectionContent = nameof(TourStepSignatureSectionContent);
    public const string TourStepPageSettingsTitle = nameof(TourStepPageSettingsTitle);
    public const string TourStepPageSettingsContent = nameof(TourStepPageSettingsContent);
    public const string TourStepHeaderTitle = nameof(TourStepHeaderTitle);
    public const string TourStepHeaderContent = nameof(TourStepHeaderContent);
    public const string TourStepFooterTitle = nameof(TourStepFooterTitle);
    public const string TourStepFooterContent = nameof(TourStepFooterContent);
    /// <summary>
    /// This is the only key not built with nameof. Its string is the literal "ChecklistTitle",
    /// which differs from the field name, so renaming the field leaves the key unchanged. The
    /// literal must also stay distinct from every other field name to avoid colliding with a nameof
    /// key.
    /// </summary>
    public const string CheckListBoxTitle = "ChecklistTitle";//报告参数
    /// <summary>
    /// Column headers for the fixed information grid, field and value, followed by the four
    /// captions of the parameter transfer list: its source list, its target list and their two
    /// search boxes.
    /// </summary>
    public const string FixFileColumnField = nameof(FixFileColumnField);//字段
    public const string FixFileColumnValue = nameof(FixFileColumnValue);//值
    public const string TransferSource = nameof(TransferSource);//可选参数
    public const string TransferSearchSource = nameof(TransferSearchSource);//搜索可选参数
    public const string TransferSearchTarget = nameof(TransferSearchTarget);//搜索已添加参数
    public const string TransferTarget = nameof(TransferTarget);//已添加参数

    #endregion

    #region 报告试样图表-模板编辑弹窗-固定信息-曲线图表

    /// <summary>
    /// Sidebar Buckets
    /// </summary>
    public const string ChartSectionTemplates = nameof(ChartSectionTemplates);
    /// <summary>
    /// The five sidebar buckets are templates, fixed info, data, plot and statistics.
    /// </summary>
    public const string ChartSectionFixedInfo = nameof(ChartSectionFixedInfo);
    public const string ChartSectionData = nameof(ChartSectionData);
    public const string ChartSectionPlot = nameof(ChartSectionPlot);
    public const string ChartSectionStatistics = nameof(ChartSectionStatistics);

    /// <summary>
    /// Plot areas
    /// </summary>
    public const string ChartNoData = nameof(ChartNoData);
    /// <summary>
    /// Axis caption keys come in three forms for each of X and Y: a short label, an axis label and
    /// a unit label.
    /// </summary>
    public const string ChartAxisXLabel = nameof(ChartAxisXLabel);
    public const string ChartAxisYLabel = nameof(ChartAxisYLabel);
    public const string ChartAxisXAxisLabel = nameof(ChartAxisXAxisLabel);
    public const string ChartAxisYAxisLabel = nameof(ChartAxisYAxisLabel);
    public const string ChartAxisXUnitLabel = nameof(ChartAxisXUnitLabel);
    public const string ChartAxisYUnitLabel = nameof(ChartAxisYUnitLabel);

    /// <summary>
    /// Tooltips
    /// </summary>
    public const string ChartMoveDownTooltip = nameof(ChartMoveDownTooltip);
    /// <summary>
    /// Chart toolbar tooltips. Each key string is the field name exactly as written, so the
    /// resource entry must use the same spelling.
    /// </summary>
    public const string ChartMoveUpTooltip = nameof(ChartMoveUpTooltip);
    public const string ChartRedrawTooltip = nameof(ChartRedrawTooltip);
    public const string CharShowFeatureDotBtnTooltip = nameof(CharShowFeatureDotBtnTooltip);
    public const string ChartCyclicAnalysisTooltip = nameof(ChartCyclicAnalysisTooltip);

    /// <summary>
    /// 导出Excel
    /// </summary>
    public const string TooltipCyclicAnalysisExportExcel = nameof(TooltipCyclicAnalysisExportExcel);

    /// <summary>
    /// 循环曲线解析
    /// </summary>
    public const string CyclicCurveAnalysisTitle = nameof(CyclicCurveAnalysisTitle);
    /// <summary>
    /// Cyclic curve analysis keys. The raw curve is shown with its loading, unloading and return
    /// branches and an average curve. The Column and Sheet keys further down name the parts of its
    /// Excel export.
    /// </summary>
    public const string CyclicCurveAnalysisCurrentSample = nameof(CyclicCurveAnalysisCurrentSample);
    public const string CyclicCurveAnalysisSuccess = nameof(CyclicCurveAnalysisSuccess);
    public const string CyclicCurveAnalysisFailure = nameof(CyclicCurveAnalysisFailure);
    public const string CyclicCurveAnalysisRawCurve = nameof(CyclicCurveAnalysisRawCurve);
    public const string CyclicCurveAnalysisLoadingBranch = nameof(CyclicCurveAnalysisLoadingBranch);
    public const string CyclicCurveAnalysisUnloadingBranch = nameof(CyclicCurveAnalysisUnloadingBranch);
    public const string CyclicCurveAnalysisReturnBranch = nameof(CyclicCurveAnalysisReturnBranch);
    public const string CyclicCurveAnalysisAverageCurve = nameof(CyclicCurveAnalysisAverageCurve);
    public const string CyclicCurveAnalysisCycleSummary = nameof(CyclicCurveAnalysisCycleSummary);
    /// <summary>
    /// These two information messages cover cases where analysis cannot start: the chosen axes are
    /// not force and displacement, or the curve data is missing. ErrorCyclicCurveAnalysis is kept
    /// for failures once analysis runs.
    /// </summary>
    public const string InfoCyclicRequiresForceDisplacementAxes = nameof(InfoCyclicRequiresForceDisplacementAxes);
    public const string InfoCyclicCurveDataUnavailable = nameof(InfoCyclicCurveDataUnavailable);
    public const string ErrorCyclicCurveAnalysis = nameof(ErrorCyclicCurveAnalysis);
    /// <summary>
    /// Sheet and column headers for the cyclic export. The raw sheet uses time, displacement and
    /// force columns, and the average sheet uses the loading, unloading and average force columns.
    /// </summary>
    public const string CyclicCurveAnalysisRawDataSheet = nameof(CyclicCurveAnalysisRawDataSheet);
    public const string CyclicCurveAnalysisAverageDataSheet = nameof(CyclicCurveAnalysisAverageDataSheet);
    public const string CyclicCurveAnalysisTimeColumn = nameof(CyclicCurveAnalysisTimeColumn);
    public const string CyclicCurveAnalysisDisplacementColumn = nameof(CyclicCurveAnalysisDisplacementColumn);
    public const string CyclicCurveAnalysisForceColumn = nameof(CyclicCurveAnalysisForceColumn);
    public const string CyclicCurveAnalysisLoadingForceColumn = nameof(CyclicCurveAnalysisLoadingForceColumn);
    public const string CyclicCurveAnalysisUnloadingForceColumn = nameof(CyclicCurveAnalysisUnloadingForceColumn);
    public const string CyclicCurveAnalysisAverageForceColumn = nameof(CyclicCurveAnalysisAverageForceColumn);
    public const string InfoCyclicCurveExportSuccess = nameof(InfoCyclicCurveExportSuccess);
    public const string ErrorCyclicCurveExport = nameof(ErrorCyclicCurveExport);

    /// <summary>
    /// 固定信息工具栏
    /// </summary>
    public const string ChartAddFixedFieldTooltip = nameof(ChartAddFixedFieldTooltip);
    /// <summary>
    /// Tooltips for the fixed information toolbar. The four template tooltips that follow carry
    /// noted texts for select, edit, delete and save-as-new.
    /// </summary>
    public const string ChartDeleteFixedFieldTooltip = nameof(ChartDeleteFixedFieldTooltip);
    public const string ChartEditParametersTooltip = nameof(ChartEditParametersTooltip);
    public const string ChartEditStatsTooltip = nameof(ChartEditStatsTooltip);
    public const string ChartToggleStatsTooltip = nameof(ChartToggleStatsTooltip);
    public const string TooltipTemplateSelect = nameof(TooltipTemplateSelect);//从下拉列表中快速切换已有模板配置
    public const string TooltipTemplateEdit = nameof(TooltipTemplateEdit);//编辑当前所选模板信息
    public const string TooltipTemplateDelete = nameof(TooltipTemplateDelete);//从模板配置中删除所选模板
    public const string TooltipTemplateSave = nameof(TooltipTemplateSave);//将当前配置保存为可重复使用的新模板
    /// <summary>
    /// Tooltips for opening a CTD, the four export formats, language switching and help. They have
    /// no noted text here.
    /// </summary>
    public const string TooltipOpenCtd = nameof(TooltipOpenCtd);
    public const string TooltipExportPdf = nameof(TooltipExportPdf);
    public const string TooltipExportWord = nameof(TooltipExportWord);
    public const string TooltipExportHtml = nameof(TooltipExportHtml);
    public const string TooltipExportExcel = nameof(TooltipExportExcel);
    public const string TooltipLanguageSwitch = nameof(TooltipLanguageSwitch);
    public const string TooltipHelp = nameof(TooltipHelp);
    /// <summary>
    /// Progress messages shown while a language switch or a data load is under way. Each is plain
    /// text without slots.
    /// </summary>
    public const string ProgressLanguageSwitch = nameof(ProgressLanguageSwitch);//正在切换语言
    public const string ProgressApplyingLocalization = nameof(ProgressApplyingLocalization);//正在应用本地化文本
    public const string ProgressBindingData = nameof(ProgressBindingData);//正在绑定表格和统计数据
    public const string ProgressGeneratingSeries = nameof(ProgressGeneratingSeries);//正在生成绘图序列
    public const string ProgressLoadingDatabase = nameof(ProgressLoadingDatabase);//正在加载数据库中的试样数据
    public const string ProgressDrawingPlot = nameof(ProgressDrawingPlot);//正在绘制试样曲线
    public const string ProgressComplete = nameof(ProgressComplete);//处理完成

    /// <summary>
    /// 新手引导
    /// </summary>
    public const string TourStepOpenTitle = nameof(TourStepOpenTitle);
    /// <summary>
    /// Guided-tour steps for the main window. Like the structure editor tour, each step pairs a
    /// Title and a Content key with the same stem.
    /// </summary>
    public const string TourStepOpenContent = nameof(TourStepOpenContent);
    public const string TourStepTemplateTitle = nameof(TourStepTemplateTitle);
    public const string TourStepTemplateContent = nameof(TourStepTemplateContent);
    public const string TourStepTemplateSaveTitle = nameof(TourStepTemplateSaveTitle);
    public const string TourStepTemplateSaveContent = nameof(TourStepTemplateSaveContent);
    public const string TourStepTemplateEditTitle = nameof(TourStepTemplateEditTitle);
    public const string TourStepTemplateEditContent = nameof(TourStepTemplateEditContent);
    public const string TourStepTemplateDeleteTitle = nameof(TourStepTemplateDeleteTitle);
    public const string TourStepTemplateDeleteContent = nameof(TourStepTemplateDeleteContent);
    public const string TourStepFixedInfoTitle = nameof(TourStepFixedInfoTitle);
    public const string TourStepFixedInfoContent = nameof(TourStepFixedInfoContent);
    public const string TourStepParametersTitle = nameof(TourStepParametersTitle);
    public const string TourStepParametersContent = nameof(TourStepParametersContent);
    public const string TourStepPlotTitle = nameof(TourStepPlotTitle);
    public const string TourStepPlotContent = nameof(TourStepPlotContent);
    /// <summary>
    /// Only this step has noted texts: a title about the statistics table and content that says a
    /// click opens the statistics editor.
    /// </summary>
    public const string TourStepStatsToggleTitle = nameof(TourStepStatsToggleTitle);//关于统计表格
    public const string TourStepStatsToggleContent = nameof(TourStepStatsToggleContent);//鼠标点击可以打开统计量编辑器
    public const string TourStepAxisTitle = nameof(TourStepAxisTitle);
    public const string TourStepAxisContent = nameof(TourStepAxisContent);
    public const string TourStepPrintPdfTitle = nameof(TourStepPrintPdfTitle);
    public const string TourStepPrintPdfContent = nameof(TourStepPrintPdfContent);
    public const string TourStepPrintWordTitle = nameof(TourStepPrintWordTitle);
    public const string TourStepPrintWordContent = nameof(TourStepPrintWordContent);
    public const string TourStepTabBoxTitle = nameof(TourStepTabBoxTitle);
    public const string TourStepTabBoxContent = nameof(TourStepTabBoxContent);
    public const string TourStepStatsTitle = nameof(TourStepStatsTitle);
    public const string TourStepStatsContent = nameof(TourStepStatsContent);
    public const string TourStepLanguageTitle = nameof(TourStepLanguageTitle);
    public const string TourStepLanguageContent = nameof(TourStepLanguageContent);
    public const string TourStepHelpTitle = nameof(TourStepHelpTitle);
    public const string TourStepHelpContent = nameof(TourStepHelpContent);
    public const string TourStepExportTitle = nameof(TourStepExportTitle);
    public const string TourStepExportContent = nameof(TourStepExportContent);
    public const string TourStepFixInputsTitle = nameof(TourStepFixInputsTitle);
    public const string TourStepFixInputsContent = nameof(TourStepFixInputsContent);

    /// <summary>
    /// 统计值
    /// </summary>
    public const string StatCount = nameof(StatCount);
    /// <summary>
    /// Labels for the statistic rows offered in the summary table: count, mean, minimum, maximum,
    /// mean absolute deviation, standard deviation, coefficient of variation and StatMNR.
    /// </summary>
    public const string StatMean = nameof(StatMean);
    public const string StatMin = nameof(StatMin);
    public const string StatMax = nameof(StatMax);
    public const string StatMeanAbsDev = nameof(StatMeanAbsDev);
    public const string StatStdDev = nameof(StatStdDev);
    public const string StatCoeffVar = nameof(StatCoeffVar);
    public const string StatMNR = nameof(StatMNR);

    #endregion

    #region 打印菜单

    /// <summary>
    /// 打印弹窗
    /// </summary>
    public const string PrintDialogTitle = nameof(PrintDialogTitle);
    /// <summary>
    /// Print dialog keys covering the page, margins, row heights, visibility switches, fonts and
    /// preview navigation.
    /// </summary>
    public const string PrintDialogPrint = nameof(PrintDialogPrint);//打印
    public const string PrintDialogPageSize = nameof(PrintDialogPageSize);
    public const string PrintDialogOrientation = nameof(PrintDialogOrientation);
    /// <summary>
    /// The two orientation texts give the same sheet in millimetres, 210 by 297 upright and 297 by
    /// 210 turned, which matches an A4 page.
    /// </summary>
    public const string PrintDialogOrientationPortrait = nameof(PrintDialogOrientationPortrait);//纵向 210 * 297 mm
    public const string PrintDialogOrientationLandscape = nameof(PrintDialogOrientationLandscape);//横向 297 * 210 mm
    public const string PrintDialogMarginLeft = nameof(PrintDialogMarginLeft);
    public const string PrintDialogMarginTop = nameof(PrintDialogMarginTop);
    public const string PrintDialogMarginRight = nameof(PrintDialogMarginRight);
    public const string PrintDialogMarginBottom = nameof(PrintDialogMarginBottom);
    public const string PrintDialogInfoLine = nameof(PrintDialogInfoLine);
    public const string PrintDialogTableRow = nameof(PrintDialogTableRow);
    public const string PrintDialogTableHeaderRow = nameof(PrintDialogTableHeaderRow);
    public const string PrintDialogHeaderHeight = nameof(PrintDialogHeaderHeight);
    public const string PrintDialogFixFileRow = nameof(PrintDialogFixFileRow);
    public const string PrintDialogDetailColumns = nameof(PrintDialogDetailColumns);
    /// <summary>
    /// PrintDialogAutoDetailColumns sits beside PrintDialogDetailColumns as a separate caption for
    /// an automatic option.
    /// </summary>
    public const string PrintDialogAutoDetailColumns = nameof(PrintDialogAutoDetailColumns);
    public const string PrintDialogTableBorderStyle = nameof(PrintDialogTableBorderStyle);
    /// <summary>
    /// The table border style choices are full grid, row lines only and no lines.
    /// </summary>
    public const string PrintDialogBorderStyleFull = nameof(PrintDialogBorderStyleFull);//全框线
    public const string PrintDialogBorderStyleRowLines = nameof(PrintDialogBorderStyleRowLines);//行线
    public const string PrintDialogBorderStyleNone = nameof(PrintDialogBorderStyleNone);//无框线
    public const string PrintDialogShowHeader = nameof(PrintDialogShowHeader);
    public const string PrintDialogShowFooter = nameof(PrintDialogShowFooter);
    public const string PrintDialogShowDate = nameof(PrintDialogShowDate);
    public const string PrintDialogDateFormat = nameof(PrintDialogDateFormat);
    /// <summary>
    /// Each date format key is noted with a sample of its own output, showing the short date, the
    /// ISO date and the date with time.
    /// </summary>
    public const string PrintDialogDateFormatShortDate = nameof(PrintDialogDateFormatShortDate);//2026/4/30
    public const string PrintDialogDateFormatIsoDate = nameof(PrintDialogDateFormatIsoDate);//2026-04-30
    public const string PrintDialogDateFormatDateTime = nameof(PrintDialogDateFormatDateTime);//2026/4/30 22:48:00
    public const string PrintDialogShowPlotGridBackground = nameof(PrintDialogShowPlotGridBackground);
    public const string PrintDialogShowNote = nameof(PrintDialogShowNote);
    public const string PrintDialogShowNoteCansu = nameof(PrintDialogShowNoteCansu);
    public const string PrintDialogShowSign = nameof(PrintDialogShowSign);
    public const string PrintDialogFontFamily = nameof(PrintDialogFontFamily);
    public const string PrintDialogTitleFont = nameof(PrintDialogTitleFont);
    public const string PrintDialogSectionFont = nameof(PrintDialogSectionFont);
    public const string PrintDialogHeaderFont = nameof(PrintDialogHeaderFont);
    public const string PrintDialogBodyFont = nameof(PrintDialogBodyFont);
    public const string PrintDialogInfoFont = nameof(PrintDialogInfoFont);
    public const string PrintDialogPrevPage = nameof(PrintDialogPrevPage);
    public const string PrintDialogNextPage = nameof(PrintDialogNextPage);
    public const string PrintDialogZoomOut = nameof(PrintDialogZoomOut);
    public const string PrintDialogZoomIn = nameof(PrintDialogZoomIn);
    public const string PrintDialogZoomReset = nameof(PrintDialogZoomReset);
    /// <summary>
    /// Captions for the zoom-to-fit control and the page navigation group. The remaining zoom keys
    /// have no noted text.
    /// </summary>
    public const string PrintDialogZoomAuto = nameof(PrintDialogZoomAuto);//适应
    public const string PrintDialogPageNavigation = nameof(PrintDialogPageNavigation);//页面导航
    public const string PrintDialogZoomControls = nameof(PrintDialogZoomControls);

    /// <summary>
    /// 导出弹窗
    /// </summary>
    public const string PrintWordTitle = nameof(PrintWordTitle);
    /// <summary>
    /// Each export dialog has a Title key and a Filter key. The Filter text is the file-type filter
    /// shown in the save dialog. Word export has only a title key.
    /// </summary>
    public const string ExportPdfTitle = nameof(ExportPdfTitle);
    public const string ExportPdfFilter = nameof(ExportPdfFilter);
    public const string ExportHtmlTitle = nameof(ExportHtmlTitle);
    public const string ExportHtmlFilter = nameof(ExportHtmlFilter);
    public const string ExportExcelTitle = nameof(ExportExcelTitle);
    public const string ExportExcelFilter = nameof(ExportExcelFilter);

    /// <summary>
    /// 打印/导出操作日志
    /// </summary>
    public const string InfoPdfExportSuccess = nameof(InfoPdfExportSuccess);//PDF 已导出至 {0}
    /// <summary>
    /// Export results. Each success text has one slot, {0}, for the output path, and each failure
    /// text has none.
    /// </summary>
    public const string InfoHtmlExportSuccess = nameof(InfoHtmlExportSuccess);//报告已导出至 {0}
    public const string InfoExcelExportSuccess = nameof(InfoExcelExportSuccess);//Excel 已导出至 {0}
    public const string ErrorPdfExport = nameof(ErrorPdfExport);//PDF导出失败
    public const string ErrorHtmlExport = nameof(ErrorHtmlExport);//HTML 导出失败
    public const string ErrorExcelExport = nameof(ErrorExcelExport);//Excel导出失败

    #endregion

    #region 模板编辑

    /// <summary>
    /// 无匹配系列
    /// </summary>
    public const string PlotNoMatchingSeries = nameof(PlotNoMatchingSeries);

    /// <summary>
    /// 节点图形信息
    /// </summary>
    public const string SectionDataMustBeJsonObject = nameof(SectionDataMustBeJsonObject);
    /// <summary>
    /// SectionDataMustBeJsonObject rejects component data that is not a JSON object. The Editor
    /// keys name the kinds of value editor a field can use: none, text, number, boolean, choice and
    /// JSON.
    /// </summary>
    public const string SectionEditorNone = nameof(SectionEditorNone);
    public const string SectionEditorText = nameof(SectionEditorText);
    public const string SectionEditorNumber = nameof(SectionEditorNumber);
    public const string SectionEditorBoolean = nameof(SectionEditorBoolean);
    public const string SectionEditorChoice = nameof(SectionEditorChoice);
    public const string SectionEditorJson = nameof(SectionEditorJson);

    #endregion

    #region 分析菜单模块

    /// <summary>
    /// 分析菜单
    /// </summary>
    public const string OpenCtdTitle = nameof(OpenCtdTitle);

    #endregion

    #region Print模块

    /// <summary>
    /// Texts used when printing. Most have no noted text here, and PrintFontsDumpMessage labels a
    /// listing of fonts.
    /// </summary>
    public const string PrintFooterPage = nameof(PrintFooterPage);
    public const string ReportSummaryDefaultTitle = nameof(ReportSummaryDefaultTitle);
    public const string PrintFontsDumpMessage = nameof(PrintFontsDumpMessage);
    public const string ReportHeaderSample = nameof(ReportHeaderSample);
    public const string ReportHeaderSampleNo = nameof(ReportHeaderSampleNo);
    /// <summary>
    /// Section titles and column headers for the printed report body. Specimen, color and result
    /// field label columns of the sample tables.
    /// </summary>
    public const string ReportDetailSectionTitle = nameof(ReportDetailSectionTitle);
    public const string ReportSummarySectionTitle = nameof(ReportSummarySectionTitle);
    public const string ReportColumnResultField = nameof(ReportColumnResultField);
    public const string ReportColumnColor = nameof(ReportColumnColor);
    public const string ReportColumnSpecimen = nameof(ReportColumnSpecimen);

    #endregion

}
