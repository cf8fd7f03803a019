/*
 * Keeps the program's shared global state as public static fields, along with numeric channel
 * codes, unit-class and language indices, a cache of unit lists per unit class, and parsers for
 * A1-style absolute cell addresses such as $B$4. The unit cache is a Dictionary keyed by unit
 * class: CacheUnitItem fills each class's array slot by slot, SetUnitList replaces a whole array,
 * GetUnitList reads one back and ClearUnitLists empties them all. Address text passes down a chain
 * of wrappers. MultiRectRangeWrapper splits on commas, each RectRangeWrapper splits on a colon,
 * and each CellWrapper pairs a row number with a ColumnWrapper, which converts between column
 * letters and 1-based indexes. Every field initializer runs once, when the type is first used, so
 * the large arrays are allocated at that moment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;  // 用于调用C方法
using System.Windows.Forms;
using CallaRio.Infrastructure.DbHelper;

namespace CallaRio.Infrastructure.DbHelper;

/// <summary>
/// Every member is static, and the fields are plain public fields with no accessors, so any code
/// can read or overwrite them at any time. Initializers run once at type initialization: MainCurve
/// gets 50000 default elements and AxisChannelName gets 101 at that point.
/// </summary>
public static class ModuleDeclare
{
    /// <summary>
    /// 窗口参数是否打开
    /// </summary>
    public static bool BfrmUserParamDisplay;

    /// <summary>
    /// 结果参数窗口是否打开
    /// </summary>
    public static bool BfrmResultParamDisplay;

    /// <summary>
    /// 计算参数窗口是否打开
    /// </summary>
    public static bool BfrmCalParamDisplay;

    /// <summary>
    /// 图形参数窗口是否打开
    /// </summary>
    public static bool BfrmChartParamDisplay;

    /// <summary>
    /// 格式窗口是否打开
    /// </summary>
    public static bool BfrmFormatDisplay;

    /// <summary>
    /// 其他参数窗口是否打开
    /// </summary>
    public static bool BfrmOtherParamDisplay;

    /// <summary>
    /// 参数是否有效
    /// </summary>
    public static bool BOpensheetFlg;

    /// <summary>
    /// 是否含有试验数据
    /// </summary>
    public static bool BTestDataFlag;

    /// <summary>
    /// 是否含有无试验参数
    /// </summary>
    public static bool BSansDataFlag;

    /// <summary>
    /// 检查是否知否组合报告打印
    /// </summary>
    public static bool BGroupReportFlag;

    /// <summary>
    /// 是否删除现有模板
    /// </summary>
    public static bool BDeleteFlag;

    /// <summary>
    /// A文件还是C文件
    /// </summary>
    public static int IDisplayType;

    /// <summary>
    /// 移动曲线ID
    /// </summary>
    public static int ICurveID;

    /// <summary>
    /// 当前曲线索引
    /// </summary>
    public static int ISelectCurveIndex;

    /// <summary>
    /// 不同模板的类型
    /// </summary>
    public static int IFileType;

    /// <summary>
    /// 当前系统是32位4/64位
    /// </summary>
    public static int IsX64Bit;

    /// <summary>
    /// TestReady的选择/启动并导出模板功能
    /// </summary>
    public static int BIsTestReadyTemplate;

    /// <summary>
    /// 打印中保存模板
    /// </summary>
    public static int BIsSaveTemplate;

    /// <summary>
    /// 上一次选区时的最后1行行数	//20220307增加
    /// </summary>
    public static int LastRangeRowIndex;

    /// <summary>
    /// 在进度条中选择的位置
    /// </summary>
    public static int ISelecttRowIndex;

    /// <summary>
    /// 是否存在参数模板
    /// </summary>
    public static bool BParamExistFlag = false;

    /// <summary>
    /// 是否存在曲线模板
    /// </summary>
    public static bool BCurveExistFlag = false;

    /// <summary>
    /// 曲线数量
    /// </summary>
    public static int CurveNume = 0;

    /// <summary>
    /// 用户参数数量
    /// </summary>
    public static int UserParamCount = 0;

    /// <summary>
    /// 结果参数数量
    /// </summary>
    public static int ResultParamCount = 0;

    /// <summary>
    /// 当前选中的试验项目名字 1
    /// </summary>
    public static string StrSelectTestprojectName = string.Empty;

    /// <summary>
    /// 未打开数据库的文件
    /// </summary>
    public static string SansMachineFilePath = string.Empty;

    /// <summary>
    /// 数据搜索路径
    /// </summary>
    public static string SearchDirPath = string.Empty;

    /// <summary>
    /// 当前数据库名字
    /// </summary>
    public static string CurrentCurveDataName = string.Empty;

    /// <summary>
    /// 数据库连接字符串
    /// </summary>
    public static string StrCnSql;

    /// <summary>
    /// 模板路径常量
    /// </summary>
    public static string OldAddress;

    /// <summary>
    /// 上次双击进来记录TestNO,还要用于判断前后是否为同一个报告	//20220307增加
    /// </summary>
    public static string StrExistTestprojectName;        //当前选择试验项目名         //20220307增加

    /// <summary>
    /// 上次双击进来记录TestType
    /// </summary>
    public static string StrExistTestprojectType;        //当前选择试验项目条件      //20220307增加

    /// <summary>
    /// Has no initializer, so it stays null until assigned, unlike the string fields above that
    /// start as string.Empty.
    /// </summary>
    public static string StrTempGroupFileName;                      //20220307增加

    /// <summary>
    /// Also starts null until some caller assigns it.
    /// </summary>
    public static string SReleaseFileName;

    /// <summary>
    /// 开始时间
    /// </summary>
    public static string[] StrStartTime = Array.Empty<string>();

    /// <summary>
    /// 结束时间
    /// </summary>
    public static string[] StrEndTime = Array.Empty<string>();

    /// <summary>
    /// 签字人默认左边 签字人姓名 	20220307增加
    /// </summary>
    public static string Name1 = "Tester";

    /// <summary>
    /// 签字人默认右边 审批人姓名	 20220307增加
    /// </summary>
    public static string Name2 = "Approver";

    /// <summary>
    /// 默认可用   20220310增加
    /// </summary>
    public static bool isNoteEnabled = true;

    /// <summary>
    /// Starts true, like isNoteEnabled; nothing in this class changes either flag.
    /// </summary>
    public static bool isSignEnabled = true;

    /// <summary>
    /// 默认不写入备注信息	20220314增加
    /// </summary>
    public static string NoteText = string.Empty;

    /// <summary>
    /// 检索出来的文件保存
    /// </summary>
    public static List<PublicStructure.SearchFile> SearchFileInfo = new();

    /// <summary>
    /// A relative registry subkey path; the doubled backslashes are C# escapes for single
    /// separators, and no hive is named, so the caller opening it picks the root key.
    /// </summary>
    public const string UnitsRegistryRoot = "Software\\ElvoDex\\TestReady\\Units";

    /// <summary>
    /// The language indices run from 0 to 12 without gaps, so they can index a 13-element table
    /// directly; they are not Windows language identifiers.
    /// </summary>
    public const int ZH_HANS = 0;

    public const int EN_US = 1;

    public const int ZH_HANT = 2;

    public const int FR_FR = 3;

    public const int DE_DE = 4;

    public const int IT_IT = 5;

    public const int JA_JP = 6;

    public const int PL_PL = 7;

    public const int RU_RU = 8;

    public const int ES_ES = 9;

    public const int PT_PT = 10;

    public const int TH_TH = 11;

    /// <summary>
    /// AR_SA is the highest language index, 12.
    /// </summary>
    public const int AR_SA = 12;

    /// <summary>
    /// 最大微小变形通道数
    /// </summary>
    public const int MAX_MICRO_CHANNEL_NUM = 16;

    /// <summary>
    /// 最小温度通道数
    /// </summary>
    public const int MIN_TEMP_CHANNEL_NUM = 1;

    /// <summary>
    /// 最大温度通道数
    /// </summary>
    public const int MAX_TEMP_CHANNEL_NUM = 80;

    /// <summary>
    /// 最大测量通道数
    /// </summary>
    public const int MAX_GAUGE_CHANNEL_NUM = 128;

    /// <summary>
    /// 最大自定义通道数
    /// </summary>
    public const int MAX_CUSTOM_CHANNEL_NUM = 32;

    /// <summary>
    /// 通道状态
    /// </summary>
    public const int CHANNEL_CONTROLLER_BASE = 4096;

    /// <summary>
    /// 串口
    /// </summary>
    public const int CHANNEL_COM_BASE = 8192;

    /// <summary>
    /// 微小变形
    /// </summary>
    public const int CHANNEL_MICRO_BASE = 8192;

    /// <summary>
    /// 温度
    /// </summary>
    public const int CHANNEL_TEMP_BASE = 8448;

    /// <summary>
    /// 洛氏
    /// </summary>
    public const int CHANNEL_AUTO_BASE = 10240;

    /// <summary>
    /// 视频
    /// </summary>
    public const int CHANNEL_VIDEO_BASE = 10256;

    /// <summary>
    /// 测量
    /// </summary>
    public const int CHANNEL_GAUGE_BASE = 16384;

    /// <summary>
    /// 计算
    /// </summary>
    public const int CHANNEL_CALC_BASE = 32768;

    /// <summary>
    /// From CHANNEL_CALC_BASE upward the bases are distinct powers of two: 32768 is 2^15, this one
    /// 2^16, then 2^17 and 2^18, with the physical stress and strain bases at 2^28 and 2^29.
    /// CD_DEFORM below starts at this base.
    /// </summary>
    public const int CHANNEL_LOGIC_BASE = 65536;

    /// <summary>
    /// 变化率
    /// </summary>
    public const int CHANNEL_RATE_BASE = 131072;

    /// <summary>
    /// 自定义
    /// </summary>
    public const int CHANNEL_CUSTOM_BASE = 262144;

    /// <summary>
    /// 物理应力
    /// </summary>
    public const int CHANNEL_PHY_STRESS_BASE = 268435456;

    /// <summary>
    /// 物理应变
    /// </summary>
    public const int CHANNEL_PHY_STRAIN_BASE = 536870912;

    /// <summary>
    /// 时间
    /// </summary>
    public const int CD_TIME = 4096;

    // 负荷
    public const int CD_LOAD = 4097;

    // 位移
    public const int CD_POSI = 4098;

    // 引伸计
    public const int CD_EXTN = 4099;

    /// <summary>
    /// CD_TIME through CD_SEN15 are consecutive, from CHANNEL_CONTROLLER_BASE plus 0 (4096) to plus
    /// 16 (4112).
    /// </summary>
    public const int CD_SEN3 = 4100;

    public const int CD_SEN4 = 4101;

    public const int CD_SEN5 = 4102;

    public const int CD_SEN6 = 4103;

    public const int CD_SEN7 = 4104;

    public const int CD_SEN8 = 4105;

    public const int CD_SEN9 = 4106;

    public const int CD_SEN10 = 4107;

    public const int CD_SEN11 = 4108;

    public const int CD_SEN12 = 4109;

    public const int CD_SEN13 = 4110;

    public const int CD_SEN14 = 4111;

    public const int CD_SEN15 = 4112;

    /// <summary>
    /// CD_BIGU is CHANNEL_CONTROLLER_BASE plus 100 (4096 + 100 = 4196), and CD_BIGD is plus 101.
    /// </summary>
    public const int CD_BIGU = 4196;

    public const int CD_BIGD = 4197;

    /// <summary>
    /// CD_EXT1 through CD_EXT6 continue right after CD_BIGD, at controller base plus 102 to plus
    /// 107.
    /// </summary>
    public const int CD_EXT1 = 4198;

    public const int CD_EXT2 = 4199;

    public const int CD_EXT3 = 4200;

    public const int CD_EXT4 = 4201;

    public const int CD_EXT5 = 4202;

    public const int CD_EXT6 = 4203;

    /// <summary>
    /// CD_CMD, CD_FEED and CD_OUT sit at controller base plus 200, 201 and 202.
    /// </summary>
    public const int CD_CMD = 4296;

    public const int CD_FEED = 4297;

    public const int CD_OUT = 4298;


    // 洛氏硬度
    public const int CD_AUTO_DEFORM = 10240;

    /// <summary>
    /// Equals CHANNEL_VIDEO_BASE, 16 above CD_AUTO_DEFORM, which equals CHANNEL_AUTO_BASE.
    /// </summary>
    public const int CD_VIDEO_DEFORM = 10256;

    // 微小变形
    public const int CD_MICRO1 = 8192;

    /// <summary>
    /// Each CD_MICROn is CHANNEL_MICRO_BASE + n - 1, so CD_MICRO2 = 8192 + 1 = 8193.
    /// </summary>
    public const int CD_MICRO2 = 8193;

    public const int CD_MICRO3 = 8194;

    public const int CD_MICRO4 = 8195;

    public const int CD_MICRO5 = 8196;

    public const int CD_MICRO6 = 8197;

    public const int CD_MICRO7 = 8198;

    public const int CD_MICRO8 = 8199;

    public const int CD_MICRO9 = 8200;

    public const int CD_MICRO10 = 8201;

    public const int CD_MICRO11 = 8202;

    public const int CD_MICRO12 = 8203;

    public const int CD_MICRO13 = 8204;

    public const int CD_MICRO14 = 8205;

    public const int CD_MICRO15 = 8206;

    public const int CD_MICRO16 = 8207;

    /// <summary>
    /// The same value as CD_MICRO16: 8192 + MAX_MICRO_CHANNEL_NUM (16) - 1 = 8207, so the range
    /// check is inclusive.
    /// </summary>
    public const int CD_MICRO_MAX = 8207;


    // 温度
    public const int CD_TEMP1 = 8448;

    /// <summary>
    /// Each CD_TEMPn is CHANNEL_TEMP_BASE + n - 1, for example CD_TEMP10 = 8448 + 9 = 8457.
    /// </summary>
    public const int CD_TEMP2 = 8449;

    public const int CD_TEMP3 = 8450;

    public const int CD_TEMP4 = 8451;

    public const int CD_TEMP5 = 8452;

    public const int CD_TEMP6 = 8453;

    public const int CD_TEMP7 = 8454;

    public const int CD_TEMP8 = 8455;

    public const int CD_TEMP9 = 8456;

    public const int CD_TEMP10 = 8457;

    public const int CD_TEMP11 = 8458;

    public const int CD_TEMP12 = 8459;

    public const int CD_TEMP13 = 8460;

    public const int CD_TEMP14 = 8461;

    public const int CD_TEMP15 = 8462;

    public const int CD_TEMP16 = 8463;

    public const int CD_TEMP17 = 8464;

    public const int CD_TEMP18 = 8465;

    public const int CD_TEMP19 = 8466;

    public const int CD_TEMP20 = 8467;

    public const int CD_TEMP21 = 8468;

    public const int CD_TEMP22 = 8469;

    public const int CD_TEMP23 = 8470;

    public const int CD_TEMP24 = 8471;

    public const int CD_TEMP25 = 8472;

    public const int CD_TEMP26 = 8473;

    public const int CD_TEMP27 = 8474;

    public const int CD_TEMP28 = 8475;

    public const int CD_TEMP29 = 8476;

    public const int CD_TEMP30 = 8477;

    public const int CD_TEMP31 = 8478;

    public const int CD_TEMP32 = 8479;

    public const int CD_TEMP33 = 8480;

    public const int CD_TEMP34 = 8481;

    public const int CD_TEMP35 = 8482;

    public const int CD_TEMP36 = 8483;

    public const int CD_TEMP37 = 8484;

    public const int CD_TEMP38 = 8485;

    public const int CD_TEMP39 = 8486;

    public const int CD_TEMP40 = 8487;

    public const int CD_TEMP41 = 8488;

    public const int CD_TEMP42 = 8489;

    public const int CD_TEMP43 = 8490;

    public const int CD_TEMP44 = 8491;

    public const int CD_TEMP45 = 8492;

    public const int CD_TEMP46 = 8493;

    public const int CD_TEMP47 = 8494;

    public const int CD_TEMP48 = 8495;

    public const int CD_TEMP49 = 8496;

    public const int CD_TEMP50 = 8497;

    public const int CD_TEMP51 = 8498;

    public const int CD_TEMP52 = 8499;

    public const int CD_TEMP53 = 8500;

    public const int CD_TEMP54 = 8501;

    public const int CD_TEMP55 = 8502;

    public const int CD_TEMP56 = 8503;

    public const int CD_TEMP57 = 8504;

    public const int CD_TEMP58 = 8505;

    public const int CD_TEMP59 = 8506;

    public const int CD_TEMP60 = 8507;

    public const int CD_TEMP61 = 8508;

    public const int CD_TEMP62 = 8509;

    public const int CD_TEMP63 = 8510;

    public const int CD_TEMP64 = 8511;

    public const int CD_TEMP65 = 8512;

    public const int CD_TEMP66 = 8513;

    public const int CD_TEMP67 = 8514;

    public const int CD_TEMP68 = 8515;

    public const int CD_TEMP69 = 8516;

    public const int CD_TEMP70 = 8517;

    public const int CD_TEMP71 = 8518;

    public const int CD_TEMP72 = 8519;

    public const int CD_TEMP73 = 8520;

    public const int CD_TEMP74 = 8521;

    public const int CD_TEMP75 = 8522;

    public const int CD_TEMP76 = 8523;

    public const int CD_TEMP77 = 8524;

    public const int CD_TEMP78 = 8525;

    public const int CD_TEMP79 = 8526;

    public const int CD_TEMP80 = 8527;

    /// <summary>
    /// The same value as CD_TEMP80: 8448 + MAX_TEMP_CHANNEL_NUM (80) - 1 = 8527, an inclusive upper
    /// bound.
    /// </summary>
    public const int CD_TEMP_MAX = 8527;

    /// <summary>
    /// CD_AUTO_DEFORM plus 8 (10240 + 8).
    /// </summary>
    public const int CD_AUTO_DEFORM_H = 10248;

    /// <summary>
    /// CD_VIDEO_DEFORM plus 8 (10256 + 8), the same offset as CD_AUTO_DEFORM_H.
    /// </summary>
    public const int CD_VIDEO_DEFORM_H = 10264;

    /// <summary>
    /// Each CD_GAUGEn is CHANNEL_GAUGE_BASE + n - 1, for example CD_GAUGE100 = 16384 + 99 = 16483.
    /// </summary>
    public const int CD_GAUGE1 = 16384;

    public const int CD_GAUGE2 = 16385;

    public const int CD_GAUGE3 = 16386;

    public const int CD_GAUGE4 = 16387;

    public const int CD_GAUGE5 = 16388;

    public const int CD_GAUGE6 = 16389;

    public const int CD_GAUGE7 = 16390;

    public const int CD_GAUGE8 = 16391;

    public const int CD_GAUGE9 = 16392;

    public const int CD_GAUGE10 = 16393;

    public const int CD_GAUGE11 = 16394;

    public const int CD_GAUGE12 = 16395;

    public const int CD_GAUGE13 = 16396;

    public const int CD_GAUGE14 = 16397;

    public const int CD_GAUGE15 = 16398;

    public const int CD_GAUGE16 = 16399;

    public const int CD_GAUGE17 = 16400;

    public const int CD_GAUGE18 = 16401;

    public const int CD_GAUGE19 = 16402;

    public const int CD_GAUGE20 = 16403;

    public const int CD_GAUGE21 = 16404;

    public const int CD_GAUGE22 = 16405;

    public const int CD_GAUGE23 = 16406;

    public const int CD_GAUGE24 = 16407;

    public const int CD_GAUGE25 = 16408;

    public const int CD_GAUGE26 = 16409;
    
    public const int CD_GAUGE27 = 16410;

    public const int CD_GAUGE28 = 16411;

    public const int CD_GAUGE29 = 16412;

    public const int CD_GAUGE30 = 16413;

    public const int CD_GAUGE31 = 16414;

    public const int CD_GAUGE32 = 16415;

    public const int CD_GAUGE33 = 16416;

    public const int CD_GAUGE34 = 16417;

    public const int CD_GAUGE35 = 16418;

    public const int CD_GAUGE36 = 16419;

    public const int CD_GAUGE37 = 16420;

    public const int CD_GAUGE38 = 16421;

    public const int CD_GAUGE39 = 16422;

    public const int CD_GAUGE40 = 16423;

    public const int CD_GAUGE41 = 16424;

    public const int CD_GAUGE42 = 16425;

    public const int CD_GAUGE43 = 16426;

    public const int CD_GAUGE44 = 16427;

    public const int CD_GAUGE45 = 16428;

    public const int CD_GAUGE46 = 16429;

    public const int CD_GAUGE47 = 16430;

    public const int CD_GAUGE48 = 16431;

    public const int CD_GAUGE49 = 16432;

    public const int CD_GAUGE50 = 16433;

    public const int CD_GAUGE51 = 16434;

    public const int CD_GAUGE52 = 16435;

    public const int CD_GAUGE53 = 16436;

    public const int CD_GAUGE54 = 16437;

    public const int CD_GAUGE55 = 16438;

    public const int CD_GAUGE56 = 16439;

    public const int CD_GAUGE57 = 16440;

    public const int CD_GAUGE58 = 16441;

    public const int CD_GAUGE59 = 16442;

    public const int CD_GAUGE60 = 16443;

    public const int CD_GAUGE61 = 16444;

    public const int CD_GAUGE62 = 16445;

    public const int CD_GAUGE63 = 16446;

    public const int CD_GAUGE64 = 16447;

    public const int CD_GAUGE65 = 16448;

    public const int CD_GAUGE66 = 16449;

    public const int CD_GAUGE67 = 16450;

    public const int CD_GAUGE68 = 16451;

    public const int CD_GAUGE69 = 16452;

    public const int CD_GAUGE70 = 16453;

    public const int CD_GAUGE71 = 16454;

    public const int CD_GAUGE72 = 16455;

    public const int CD_GAUGE73 = 16456;

    public const int CD_GAUGE74 = 16457;

    public const int CD_GAUGE75 = 16458;

    public const int CD_GAUGE76 = 16459;

    public const int CD_GAUGE77 = 16460;

    public const int CD_GAUGE78 = 16461;

    public const int CD_GAUGE79 = 16462;

    public const int CD_GAUGE80 = 16463;

    public const int CD_GAUGE81 = 16464;

    public const int CD_GAUGE82 = 16465;

    public const int CD_GAUGE83 = 16466;

    public const int CD_GAUGE84 = 16467;

    public const int CD_GAUGE85 = 16468;

    public const int CD_GAUGE86 = 16469;

    public const int CD_GAUGE87 = 16470;

    public const int CD_GAUGE88 = 16471;

    public const int CD_GAUGE89 = 16472;

    public const int CD_GAUGE90 = 16473;

    public const int CD_GAUGE91 = 16474;

    public const int CD_GAUGE92 = 16475;

    public const int CD_GAUGE93 = 16476;

    public const int CD_GAUGE94 = 16477;

    public const int CD_GAUGE95 = 16478;

    public const int CD_GAUGE96 = 16479;

    public const int CD_GAUGE97 = 16480;

    public const int CD_GAUGE98 = 16481;

    public const int CD_GAUGE99 = 16482;

    public const int CD_GAUGE100 = 16483;

    public const int CD_GAUGE101 = 16484;

    public const int CD_GAUGE102 = 16485;

    public const int CD_GAUGE103 = 16486;

    public const int CD_GAUGE104 = 16487;

    public const int CD_GAUGE105 = 16488;

    public const int CD_GAUGE106 = 16489;

    public const int CD_GAUGE107 = 16490;

    public const int CD_GAUGE108 = 16491;

    public const int CD_GAUGE109 = 16492;

    public const int CD_GAUGE110 = 16493;

    public const int CD_GAUGE111 = 16494;

    public const int CD_GAUGE112 = 16495;

    public const int CD_GAUGE113 = 16496;

    public const int CD_GAUGE114 = 16497;

    public const int CD_GAUGE115 = 16498;

    public const int CD_GAUGE116 = 16499;

    public const int CD_GAUGE117 = 16500;

    public const int CD_GAUGE118 = 16501;

    public const int CD_GAUGE119 = 16502;

    public const int CD_GAUGE120 = 16503;

    public const int CD_GAUGE121 = 16504;

    public const int CD_GAUGE122 = 16505;

    public const int CD_GAUGE123 = 16506;

    public const int CD_GAUGE124 = 16507;

    public const int CD_GAUGE125 = 16508;

    public const int CD_GAUGE126 = 16509;

    public const int CD_GAUGE127 = 16510;

    public const int CD_GAUGE128 = 16511;

    /// <summary>
    /// The same value as CD_GAUGE128: 16384 + MAX_GAUGE_CHANNEL_NUM (128) - 1 = 16511.
    /// </summary>
    public const int CD_GAUGE_MAX = 16511;

    /// <summary>
    /// Equals CHANNEL_CALC_BASE; the next two calculated codes step by 10.
    /// </summary>
    public const int CD_CALC_LOAD = 32768;

    /// <summary>
    /// CD_CALC_LOAD + 10.
    /// </summary>
    public const int CD_CALC_POSI = 32778;

    /// <summary>
    /// CD_CALC_LOAD + 20.
    /// </summary>
    public const int CD_CALC_EXTN = 32788;

    /// <summary>
    /// Equals CHANNEL_LOGIC_BASE; the codes that follow step by 10, except CD_STRAIN_H.
    /// </summary>
    public const int CD_DEFORM = 65536;

    public const int CD_STRESS = 65546;

    public const int CD_STRAIN = 65556;

    /// <summary>
    /// CD_STRAIN + 5 (65556 + 5), placed between the 10-step codes.
    /// </summary>
    public const int CD_STRAIN_H = 65561;

    public const int CD_TRUE_STRESS = 65566;

    public const int CD_TRUE_STRAIN = 65576;

    public const int CD_SAMPLE_HIGH = 65586;

    public const int CD_ABSOLUTE_POSI = 65596;

    public const int CD_STRESS_INTENSITY_FACTOR = 65606;

    /// <summary>
    /// Each sensor rate code is CHANNEL_RATE_BASE plus the sensor's own code: 131072 + CD_LOAD
    /// (4097) = 135169, and CD_BIGU_RATE = 131072 + 4196 = 135268.
    /// </summary>
    public const int CD_LOAD_RATE = 135169;

    public const int CD_POSI_RATE = 135170;

    public const int CD_EXTN_RATE = 135171;

    public const int CD_SEN3_RATE = 135172;

    public const int CD_SEN4_RATE = 135173;

    public const int CD_SEN5_RATE = 135174;

    public const int CD_SEN6_RATE = 135175;

    public const int CD_SEN7_RATE = 135176;

    public const int CD_SEN8_RATE = 135177;

    public const int CD_SEN9_RATE = 135178;

    public const int CD_SEN10_RATE = 135179;

    public const int CD_SEN11_RATE = 135180;

    public const int CD_SEN12_RATE = 135181;

    public const int CD_SEN13_RATE = 135182;

    public const int CD_SEN14_RATE = 135183;

    public const int CD_SEN15_RATE = 135184;

    public const int CD_BIGU_RATE = 135268;

    public const int CD_BIGD_RATE = 135269;

    public const int CD_EXT1_RATE = 135270;

    public const int CD_EXT2_RATE = 135271;

    public const int CD_EXT3_RATE = 135272;

    public const int CD_EXT4_RATE = 135273;

    public const int CD_EXT5_RATE = 135274;

    public const int CD_EXT6_RATE = 135275;

    // 负荷速率(Load control)，位移速率(Position control)，应变速率(strain control)
    public const int CD_CALC_LOAD_RATE = 163840;

    /// <summary>
    /// 131072 + CD_CALC_POSI (32778) = 163850, by the same rate-base addition as the sensor rates.
    /// </summary>
    public const int CD_CALC_POSI_RATE = 163850;

    public const int CD_CALC_EXTN_RATE = 163860;
    // 变形速率，压缩或者拉伸相同速率的速度(deformation control)
    public const int CD_DEFORM_RATE = 196608;

    /// <summary>
    /// CHANNEL_RATE_BASE + CD_STRESS: 131072 + 65546 = 196618.
    /// </summary>
    public const int CD_STRESS_RATE = 196618;

    public const int CD_STRAIN_RATE = 196628;

    /// <summary>
    /// CHANNEL_RATE_BASE + CD_STRAIN_H: 131072 + 65561 = 196633.
    /// </summary>
    public const int CD_STRAIN_H_RATE = 196633;

    public const int CD_TRUE_STRESS_RATE = 196638;

    public const int CD_TRUE_STRAIN_RATE = 196648;

    public const int CD_SAMPLE_HIGH_RATE = 196658;

    /// <summary>
    /// CHANNEL_RATE_BASE + CD_STRESS_INTENSITY_FACTOR: 131072 + 65606 = 196678.
    /// </summary>
    public const int CD_STRESS_INTENSITY_FACTOR_RATE = 196678;

    public const int CD_RATE_MAX = 196658;

    // 自定义
    public const int CD_CUSTOM1 = 262144;

    /// <summary>
    /// Each CD_CUSTOMn is CHANNEL_CUSTOM_BASE + n - 1, for example CD_CUSTOM2 = 262144 + 1.
    /// </summary>
    public const int CD_CUSTOM2 = 262145;

    public const int CD_CUSTOM3 = 262146;

    public const int CD_CUSTOM4 = 262147;

    public const int CD_CUSTOM5 = 262148;

    public const int CD_CUSTOM6 = 262149;

    public const int CD_CUSTOM7 = 262150;

    public const int CD_CUSTOM8 = 262151;

    public const int CD_CUSTOM9 = 262152;

    public const int CD_CUSTOM10 = 262153;

    public const int CD_CUSTOM11 = 262154;

    public const int CD_CUSTOM12 = 262155;

    public const int CD_CUSTOM13 = 262156;

    public const int CD_CUSTOM14 = 262157;

    public const int CD_CUSTOM15 = 262158;

    public const int CD_CUSTOM16 = 262159;

    public const int CD_CUSTOM17 = 262160;

    public const int CD_CUSTOM18 = 262161;

    public const int CD_CUSTOM19 = 262162;

    public const int CD_CUSTOM20 = 262163;

    public const int CD_CUSTOM21 = 262164;

    public const int CD_CUSTOM22 = 262165;

    public const int CD_CUSTOM23 = 262166;

    public const int CD_CUSTOM24 = 262167;

    public const int CD_CUSTOM25 = 262168;

    public const int CD_CUSTOM26 = 262169;

    public const int CD_CUSTOM27 = 262170;

    public const int CD_CUSTOM28 = 262171;

    public const int CD_CUSTOM29 = 262172;

    public const int CD_CUSTOM30 = 262173;

    public const int CD_CUSTOM31 = 262174;

    public const int CD_CUSTOM32 = 262175;

    /// <summary>
    /// The same value as CD_CUSTOM32: 262144 + MAX_CUSTOM_CHANNEL_NUM (32) - 1 = 262175.
    /// </summary>
    public const int CD_CUSTOM_MAX = 262175;


    /// <summary>
    /// CHANNEL_PHY_STRESS_BASE plus a sensor code: 268435456 + CD_LOAD (4097) = 268439553. The base
    /// is 2^28, far above every sensor code, so subtracting it gives back CD_LOAD.
    /// </summary>
    public const int CD_LOAD_STRESS = 268439553;

    public const int CD_EXTN_STRESS = 268439555;

    public const int CD_SEN3_STRESS = 268439556;

    public const int CD_SEN4_STRESS = 268439557;

    public const int CD_SEN5_STRESS = 268439558;

    public const int CD_SEN6_STRESS = 268439559;

    public const int CD_SEN7_STRESS = 268439560;

    public const int CD_SEN8_STRESS = 268439561;

    public const int CD_SEN9_STRESS = 268439562;

    public const int CD_SEN10_STRESS = 268439563;

    public const int CD_SEN11_STRESS = 268439564;

    public const int CD_SEN12_STRESS = 268439565;

    public const int CD_SEN13_STRESS = 268439566;

    public const int CD_SEN14_STRESS = 268439567;

    public const int CD_SEN15_STRESS = 268439568;

    /// <summary>
    /// 268435456 + CD_EXT1 (4198) = 268439654, the same stress-base addition.
    /// </summary>
    public const int CD_EXT1_STRESS = 268439654;

    public const int CD_EXT2_STRESS = 268439655;

    public const int CD_EXT3_STRESS = 268439656;

    public const int CD_EXT4_STRESS = 268439657;

    public const int CD_EXT5_STRESS = 268439658;

    public const int CD_EXT6_STRESS = 268439659;

    /// <summary>
    /// CHANNEL_PHY_STRAIN_BASE plus a sensor code: 536870912 + CD_POSI (4098) = 536875010.
    /// Subtracting the 2^29 base gives back CD_POSI.
    /// </summary>
    public const int CD_POSI_STRAIN = 536875010;

    public const int CD_EXTN_STRAIN = 536875011;

    public const int CD_SEN3_STRAIN = 536875012;
    public const int CD_SEN4_STRAIN = 536875013;

    public const int CD_SEN5_STRAIN = 536875014;

    public const int CD_SEN6_STRAIN = 536875015;

    public const int CD_SEN7_STRAIN = 536875016;

    public const int CD_SEN8_STRAIN = 536875017;
    public const int CD_SEN9_STRAIN = 536875018;

    public const int CD_SEN10_STRAIN = 536875019;

    public const int CD_SEN11_STRAIN = 536875020;

    public const int CD_SEN12_STRAIN = 536875021;
    public const int CD_SEN13_STRAIN = 536875022;

    public const int CD_SEN14_STRAIN = 536875023;

    public const int CD_SEN15_STRAIN = 536875024;

    /// <summary>
    /// 536870912 + CD_BIGU (4196) = 536875108.
    /// </summary>
    public const int CD_BIGU_STRAIN = 536875108;

    public const int CD_BIGD_STRAIN = 536875109;

    public const int CD_EXT1_STRAIN = 536875110;

    public const int CD_EXT2_STRAIN = 536875111;

    public const int CD_EXT3_STRAIN = 536875112;

    public const int CD_EXT4_STRAIN = 536875113;

    public const int CD_EXT5_STRAIN = 536875114;

    public const int CD_EXT6_STRAIN = 536875115;

    /// <summary>
    /// 坐标轴通道信息
    /// </summary>
    public static AxisStu[] AxisChannelName = new AxisStu[101];

    /// <summary>
    /// 语种
    /// </summary>
    public static int LangugeID;

    /// <summary>
    /// Starts false; nothing in this class sets it.
    /// </summary>
    public static bool LanguageOverrideSpecified = false;

    /// <summary>
    /// Unit classes are numbered 0 to 35 without gaps, with UNIT_INERTIA_POLAR highest. UnitLists
    /// takes any int key, so nothing here limits keys to this range.
    /// </summary>
    public const int UNIT_NONE = 0;
    public const int UNIT_NUMBER = 1;
    public const int UNIT_TIME = 2;
    public const int UNIT_LENGTH = 3;
    public const int UNIT_LENGTH_RATE = 4;
    public const int UNIT_LENGTH_RATE2 = 5;
    public const int UNIT_FORCE = 6;
    public const int UNIT_FORCE_RATE = 7;
    public const int UNIT_STRESS = 8;
    public const int UNIT_STRESS_RATE = 9;
    public const int UNIT_STRAIN = 10;
    public const int UNIT_STRAIN_RATE = 11;
    public const int UNIT_ANGLE = 12;
    public const int UNIT_ANGLE_RATE = 13;
    public const int UNIT_ANGLE_RATE2 = 14;
    public const int UNIT_TEMPERATURE = 15;
    public const int UNIT_TEMPERATURE_RATE = 16;
    public const int UNIT_RATIO = 17;
    public const int UNIT_AREA = 18;
    public const int UNIT_VOLUMN = 19;
    public const int UNIT_MASS = 20;
    public const int UNIT_DENSITY = 21;
    public const int UNIT_VOLTAGE = 22;
    public const int UNIT_SENSITIVITY = 23;
    public const int UNIT_CURRENT = 24;
    public const int UNIT_RESISTANCE = 25;
    public const int UNIT_FREQUENCY = 26;
    public const int UNIT_POWER = 27;
    public const int UNIT_ENERGY = 28;
    public const int UNIT_TORQUE = 29;
    public const int UNIT_SIDE_STRESS = 30;
    public const int UNIT_SIDE_STRESS_RATE = 31;
    public const int UNIT_LINEAR_DENSITY = 32;
    public const int UNIT_LINEAR_STRESS = 33;
    public const int UNIT_LINEAR_STRESS_RATE = 34;
    public const int UNIT_INERTIA_POLAR = 35;

    /// <summary>
    /// 组合报告信息
    /// </summary>
    public static System.Collections.Generic.List<structGroupReport> GroupReportInfo = new List<structGroupReport>();

    /// <summary>
    /// 创建中
    /// </summary>
    public static long dbInitOK = 0;

    public static string fileNameWithoutExtension = string.Empty;

    /// <summary>
    /// Binds the Win32 GetUserDefaultUILanguage export. It returns a Windows language identifier,
    /// which uses a different numbering from the ZH_HANS to AR_SA indices above, so the result must
    /// be mapped before it is stored as one of those indices.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern int GetUserDefaultUILanguage();  //用于调用C方法

    /// <summary>
    /// 存放曲线数据的存储实例
    /// </summary>
    public static PublicStructure.CurveInnerStruct[] MainCurve = new PublicStructure.CurveInnerStruct[50000];



    /// <summary>
    /// 单位值存储
    /// </summary>
    public static string[] strUnitName = Array.Empty<string>();


    /// <summary>
    /// These per-class arrays start null and are separate from the UnitLists dictionary: the
    /// unit-list methods below neither read nor write them.
    /// </summary>
    public static UnitListItem[] NonoUnit;
    public static UnitListItem[] NumberUnit;
    public static UnitListItem[] TimeUnit;
    public static UnitListItem[] LengthUnit;
    public static UnitListItem[] LengthRateUnit;
    public static UnitListItem[] LengthRate2Unit;
    public static UnitListItem[] LoadUnit;
    public static UnitListItem[] LoadRateUnit;
    public static UnitListItem[] StressUnit;
    public static UnitListItem[] StressRateUnit;
    public static UnitListItem[] StrainUnit;
    public static UnitListItem[] StrainRateUnit;
    public static UnitListItem[] AngleUnit;
    public static UnitListItem[] AngleRateUnit;
    public static UnitListItem[] AngleRate2Unit;
    public static UnitListItem[] TemperatureUnit;
    public static UnitListItem[] TemperatureRateUnit;
    public static UnitListItem[] RatioUnit;
    public static UnitListItem[] AreaUnit;
    public static UnitListItem[] VolmunUnit;
    public static UnitListItem[] MassUnit;
    public static UnitListItem[] DensityUnit;
    public static UnitListItem[] VotageUnit;
    public static UnitListItem[] SensitivityUnit;
    public static UnitListItem[] CurrentUnit;
    public static UnitListItem[] ResistancerUnit;
    public static UnitListItem[] FrequenCyUnit;
    public static UnitListItem[] PowerRUnit;
    public static UnitListItem[] EnergyUnit;
    public static UnitListItem[] TorqueUnit;
    public static UnitListItem[] SideStressUnit;
    public static UnitListItem[] SideStressRateUnit;
    public static UnitListItem[] LinerDensityLinerUnit;
    public static UnitListItem[] LinerstressUnit;
    public static UnitListItem[] LinerstressRateUnit;
    public static UnitListItem[] InertiaPolarUnit;

    /// <summary>
    /// Only the reference is readonly; entries can still be added, replaced and cleared. Each value
    /// is indexed by UnitListItem.UnitIndex, as CacheUnitItem arranges.
    /// </summary>
    public static readonly Dictionary<int, UnitListItem[]> UnitLists = new();

    /// <summary>
    /// Gives the cached array for a unit class; UnitLists holds this same array, so writes into it
    /// change the cache directly.
    /// </summary>
    public static UnitListItem[] GetUnitList(int unitClass)
    {
        // An unknown class yields a shared empty array instead of throwing. A null that
        // SetUnitList stored is returned as null.
        return UnitLists.TryGetValue(unitClass, out var items) ? items : Array.Empty<UnitListItem>();
    }

    /// <summary>
    /// Places one item at the slot given by its own UnitIndex, creating or growing the class's
    /// array as needed. For example, caching index 3 into an empty class makes a 4-element array
    /// with slots 0 to 2 left at default; caching index 1 next keeps length 4 and fills slot 1. An
    /// item with an index already present overwrites the earlier one.
    /// </summary>
    public static void CacheUnitItem(int unitClass, UnitListItem item)
    {
        // A negative index has no slot, so the item is silently dropped.
        if (item.UnitIndex < 0)
        {
            return;
        }

        if (!UnitLists.TryGetValue(unitClass, out var items))
        {
            // The first item for a class sizes the array exactly to its index plus one.
            items = new UnitListItem[item.UnitIndex + 1];
        }

        // Array.Resize copies into a new, longer array. A caller still holding the old array from
        // GetUnitList does not see items added after the growth.
        if (items.Length <= item.UnitIndex)
        {
            Array.Resize(ref items, item.UnitIndex + 1);
        }

        items[item.UnitIndex] = item;
        // Reassigning is required because the array may be a new one, from first creation or from
        // Array.Resize, that the dictionary does not hold yet.
        UnitLists[unitClass] = items;
    }

    /// <summary>
    /// Replaces the whole entry for the class, discarding items cached earlier. The array is stored
    /// as given, with no check for null or slot order.
    /// </summary>
    public static void SetUnitList(int unitClass, UnitListItem[] items)
    {
        UnitLists[unitClass] = items;
    }

    public static void ClearUnitLists()
    {
        // Afterwards GetUnitList returns an empty array for every class until items are cached or
        // set again.
        UnitLists.Clear();
    }

    /// <summary>
    /// Being a struct, elements of AxisChannelName start with null strings, zero ids and a default
    /// Color. Assign through the array element itself, as in AxisChannelName[i].Name = value,
    /// because changes to a local copy never reach the array.
    /// </summary>
    public struct AxisStu
    {
        public int ParamId;
        public string Name;
        public string UnitClass;
        public int UnitIndex;
        public string UnitName;
        public float UnitCoeffi;
        public string ChannelCellList;
        public int ChannelId;
        public System.Drawing.Color AxisColor;
    }

    /// <summary>
    /// A default value has a null UnitName and UnitIndex 0. So a gap left by CacheUnitItem at, say,
    /// slot 2 reports UnitIndex 0, not 2.
    /// </summary>
    public struct UnitListItem
    {
        public string UnitName;
        public int UnitIndex;
        public float Coefficient;
        public float Offset;
    }

    /// <summary>
    /// A default instance has a null TestNo list, so the list has to be created before anything is
    /// added.
    /// </summary>
    public struct structGroupReport
    {
        /// <summary>
        /// 已选择文件的当前名称与路径
        /// </summary>
        public string fileName;

        /// <summary>
        /// 同一个文件名的TestNo
        /// </summary>
        public System.Collections.Generic.List<string> TestNo;
    }

    /// <summary>
    /// 把试验参数导出报表时存储试验数据用到数组。
    /// </summary>
    public static string[,] StrReportParam;

    /// <summary>
    /// Null until assigned; its dimensions are whatever the assigning code allocates.
    /// </summary>
    public static string[,] StrReportParamFill;

    /// <summary>
    /// Holds one shared Form reference, null until assigned.
    /// </summary>
    public static Form MyFrmGroupReport;

    public static PublicStructure.TestProjectParam SearchDataInfo;	 //20221018增加  存放检测到的indicator格式试验数据 

    /// <summary>
    /// 把Excel列名包装成1-based的index
    /// </summary>
    /// <example>1 -> A, 2 -> B, 54 -> BB</example>
    public class ColumnWrapper
    {
        /// <summary>
        /// A, B, C, ..., Z, AA, AB, AC, ..., AZ, BA, BB, BC, ..., BZ, ...
        /// </summary>
        private const string ColumnCharacters = " ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Both backing fields are set only in the constructors, so a wrapper never changes after
        /// creation.
        /// </summary>
        private readonly int indexValue;
        private readonly string nameValue;

        /// <summary>
        /// 列名的下标（1-based）
        /// </summary>
        public int Index => indexValue;

        /// <summary>
        /// 列名
        /// </summary>
        public string Name => nameValue;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">列名，如A, BB, etc. <see cref="ColumnWrapper"/> for more details. </param>
        public ColumnWrapper(string name)
        {
            // Null, empty and whitespace-only names are all rejected here, before any letters are
            // parsed.
            if (string.IsNullOrWhiteSpace(name))
            {
                // The single-argument ArgumentException constructor treats the text as the
                // message, so the message is "name" and ParamName is left unset.
                throw new ArgumentException(nameof(name));
            }
            // The name is kept as passed, including its case. new ColumnWrapper("bb").Name is "bb"
            // while its Index is 54.
            nameValue = name;
            indexValue = GetIndex(name);
        }

        /// <summary>
        /// Converts a 1-based index to letters in bijective base 26, which has no zero digit. For
        /// 54, quotient = 53 / 26 = 2 and remainder = 54 % 26 = 2, giving GetName(2) = "B" plus
        /// 'B', so "BB". For 52, quotient 1 and remainder 0 become "A" plus 'Z', so "AZ".
        /// </summary>
        private static string GetName(int index)
        {
            // Zero and negative indexes have no column name. The public int constructor reaches
            // this check through GetName.
            if (index <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            // The quotient uses index - 1 so that multiples of 26 stay in the shorter prefix: 26
            // gives quotient 0, so "Z", not "AZ".
            int quotient = (index - 1) / 26, remainder = index % 26;
            var prefix = quotient > 0 ? GetName(quotient) : string.Empty;
            // A remainder of 0 means the last letter is Z, the 26th.
            if (remainder == 0) { remainder = 26; }

            // ColumnCharacters starts with a space, so position 1 is 'A' and a remainder from 1 to
            // 26 indexes its letter directly.
            var ch = ColumnCharacters[remainder];
            return prefix + ch;
        }

        /// <summary>
        /// Reads the letters right to left, Horner style, each letter's position being its value
        /// from 1 to 26. For "BB": 'B' adds 1 × 2 = 2, then 'B' adds 26 × 2 = 52, total 54. For
        /// "AA": 1 + 26 = 27.
        /// </summary>
        private static int GetIndex(string name)
        {
            var length = name.Length;
            int multiBase = 1, index = 0;
            for (var i = length - 1; i >= 0; i--)
            {
                var ch = name[i];
                // ToUpperInvariant lets lowercase letters map to the same value as uppercase,
                // independent of the current culture.
                var pos = ColumnCharacters.IndexOf(char.ToUpperInvariant(ch));
                // A digit or symbol is not in ColumnCharacters, so IndexOf gives -1 and parsing
                // stops with an exception.
                if (pos < 0)
                {
                    throw new ArgumentException(nameof(name));
                }
                index += multiBase * pos;
                multiBase *= 26;
            }
            return index;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="index">列的坐标（1-based）， 如1, 28, etc. <see cref="ColumnWrapper"/> for more details. </param>
        public ColumnWrapper(int index)
        {
            // GetName throws for an index of 0 or less before any field is set; a valid index
            // always produces an uppercase Name.
            nameValue = GetName(index);
            indexValue = index;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashing by index alone matches Equals, so wrappers made from "bb", "BB" and 54 share
            // a hash bucket.
            return indexValue;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality compares only the index, so new ColumnWrapper("bb") equals new
            // ColumnWrapper(54) despite the different Name text. The == operator is not
            // overloaded, so == on two wrappers still compares references.
            var col = obj as ColumnWrapper;
            return null != col && col.indexValue == indexValue;
        }
    }

    /// <summary>
    /// 把Excel单元格的坐标包装成类
    /// </summary>
    /// <example>Excel单元格的坐标包装成类</example>
    public class CellWrapper
    {
        /// <summary>
        /// Address, row and column are fixed by the constructors. cellValue starts empty and
        /// nothing in this class assigns it.
        /// </summary>
        private readonly string addr;
        private readonly int rowValue;
        private readonly ColumnWrapper columnValue;
        private string cellValue = string.Empty;

        /// <summary>
        /// 获得地址的字符串
        /// </summary>
        public string Address => addr;

        /// <summary>
        /// 获得行坐标
        /// </summary>
        public int RowIndex => rowValue;

        /// <summary>
        /// 获得列坐标
        /// </summary>
        public ColumnWrapper Column => columnValue;

        /// <summary>
        /// 获得值
        /// </summary>
        public string Value => cellValue;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="row">行坐标（1-based）</param>
        /// <param name="column">列坐标包装</param>
        public CellWrapper(int row, ColumnWrapper column)
        {
            // The row is taken without a range check, so 0 or a negative row is accepted and
            // written into Address.
            rowValue = row;
            columnValue = column ?? throw new ArgumentNullException(nameof(column));
            // Builds the absolute form, for example row 4 with column "B" gives "$B$4". It uses
            // column.Name as stored, so a column built from "b" gives "$b$4".
            addr = "$" + column.Name + "$" + row.ToString();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="address">单元格地址，例如$B$4</param>
        public CellWrapper(string address)
        {
            // Null, empty and whitespace-only addresses throw ArgumentException here.
            // RectRangeWrapper relies on that exception type to detect a half it cannot parse.
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new ArgumentException(nameof(address));
            }
            addr = address;

            // The pattern is unanchored and takes letters of either case. The first "$COL$ROW"
            // found anywhere is used, so "$B$4:$C$5" yields B4, while Address keeps the full input
            // text.
            var matches = AddressRegex.Matches(address);
            // Text with no "$letters$digits" part, such as "B4" or "$3", throws ArgumentException
            // here.
            if (0 == matches.Count)
            {
                throw new ArgumentException(nameof(address));
            }
            var match = matches[0];
            // Group 1 holds only letters, so this ColumnWrapper constructor cannot fail on
            // characters.
            columnValue = new ColumnWrapper(match.Groups[1].Value);
            // The row pattern starts with 1 to 9, so the row is at least 1. A row beyond int range
            // makes int.Parse throw OverflowException rather than ArgumentException.
            rowValue = int.Parse(match.Groups[2].Value);
        }

        /// <summary>
        /// Compiled once per type and shared by every instance; it is unanchored, unlike
        /// SingleCellRegex in RectRangeWrapper.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex AddressRegex
    = new System.Text.RegularExpressions.Regex(@"\$([A-Za-z]+)\$([1-9][0-9]*)", System.Text.RegularExpressions.RegexOptions.Compiled);
    }

    /// <summary>
    /// 单元格地址，例如$B$4, $E$23:$F$56
    /// </summary>
    public class RectRangeWrapper
    {
        /// <summary>
        /// A range ends up in one of three states: both corners set; wide, with at least the right
        /// corner missing; or no corners at all, which happens when the text is neither a colon
        /// pair nor one exact cell.
        /// </summary>
        private readonly string addr;
        private readonly bool isWide;
        private readonly CellWrapper leftTop, rightBottom;

        /// <summary>
        /// 获得地址字符串
        /// </summary>
        public string Address => addr;

        /// <summary>
        /// 是否是宽区域，一般指整行或者整列
        /// </summary>
        public bool IsWideRange => isWide;

        /// <summary>
        /// 获得左上角的单元格
        /// </summary>
        public CellWrapper LeftTopCell => leftTop;

        /// <summary>
        /// 获得右下角的单元格
        /// </summary>
        public CellWrapper RightBottomCell => rightBottom;

        /// <summary>
        /// 当不是宽区域时，获得区域的宽度
        /// </summary>
        public int Width
        {
            // Counts columns inclusively: "$E$23:$F$56" gives 6 - 5 + 1 = 2, and a single cell
            // gives 1. It returns 0 when either corner is missing, which covers every wide range.
            get
            {
                if (rightBottom != null && leftTop != null)
                {
                    return rightBottom.Column.Index - leftTop.Column.Index + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// 当不是宽区域时，获得区域的高度
        /// </summary>
        public int Height
        {
            // Counts rows inclusively: "$E$23:$F$56" gives 56 - 23 + 1 = 34. It returns 0 when a
            // corner is missing.
            get
            {
                if (rightBottom != null && leftTop != null)
                {
                    return rightBottom.RowIndex - leftTop.RowIndex + 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="address">单元格地址，如$B$4, $E$23:$F$56等</param>
        public RectRangeWrapper(string address)
        {
            // Only null throws. Any other text produces an object, with malformed input showing up
            // through missing corners.
            addr = address ?? throw new ArgumentNullException(nameof(address));
            // The colon must come after the first character. A leading colon, as in ":$B$4", falls
            // to the single-cell branch and fails its anchored check, leaving no corners and
            // IsWideRange false.
            if (address.IndexOf(':') > 0)
            {
                // Only the first two pieces are used, so anything after a second colon is ignored.
                var addrs = address.Split(':');
                try
                {
                    // The corners are parsed left to right. In "$B$4:$9" the first succeeds and
                    // the second throws, so the range is wide but keeps LeftTopCell set while
                    // RightBottomCell stays null.
                    leftTop = new CellWrapper(addrs[0]);
                    rightBottom = new CellWrapper(addrs[1]);
                }
                catch (ArgumentException) // 如果正常范围内解析失败，尝试作为宽范围处理
                {
                    // Whole-row or whole-column forms such as "$3:$9" or "$A:$C" land here, as
                    // does "$B$4:", whose empty right half is rejected. OverflowException from a
                    // huge row number is not caught and escapes the constructor.
                    isWide = true;
                }
            }
            else if (SingleCellRegex.IsMatch(address))
            {
                // The anchored pattern allows exactly one cell with nothing around it, so " $B$4"
                // or "$B$4x" leave both corners null.
                leftTop = new CellWrapper(address);
                // Both corners share one CellWrapper, so Width and Height each come out as 1.
                rightBottom = leftTop;
            }
        }

        // 静态正则表达式实例，只编译一次
        private static readonly System.Text.RegularExpressions.Regex SingleCellRegex
            = new System.Text.RegularExpressions.Regex(@"^\$[A-Za-z]+\$[1-9][0-9]*$", System.Text.RegularExpressions.RegexOptions.Compiled);
    }

    /// <summary>
    /// 多个单元格表达式，例如$B$4, $E$23:$F$34, $4:$16
    /// </summary>
    /// <example>多个单元格表达式，例如$B$4, $E$23:$F$34, $4:$16</example>
    /// <code>
    /// var mrr = new MultiRectRangeWrapper("$A$4, $E$3:$F$8, $3:$9");
    /// var first_range = mrr.Areas[0];
    /// var fist_range_width = first_range.Width;   // 1
    /// var fist_range_height = first_range.Height; // 1
    /// 
    /// var second_range = mrr.Areas[1];
    /// var second_range_width = second_range.Width;    // 2
    /// var second_range_height= second_range.Height;   // 6
    /// </code>
    public class MultiRectRangeWrapper
    {
        /// <summary>
        /// Filled only by the constructor; the list itself is exposed through Areas, so callers can
        /// still modify its contents.
        /// </summary>
        private readonly List<RectRangeWrapper> rectRanges;
        private readonly string addr;

        /// <summary>
        /// 获得集合
        /// </summary>
        public List<RectRangeWrapper> Areas => rectRanges;

        /// <summary>
        /// 获得地址字符串
        /// </summary>
        public string Address => addr;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="address">地址字符串</param>
        public MultiRectRangeWrapper(string address)
        {
            // Null throws. An empty string still gives one area, which has no corners and is not
            // wide.
            addr = address ?? throw new ArgumentNullException(nameof(address));

            rectRanges = new List<RectRangeWrapper>();
            string[] addrs;
            // Without a comma the text is passed on untrimmed, so a lone " $B$4" fails the
            // anchored single-cell check and yields a range with no corners.
            if (addr.IndexOf(',') < 0)
            {
                addrs = new[] { addr };
            }
            else
            {
                // Each piece is trimmed of surrounding spaces, so a lone cell such as " $B$4"
                // passes the anchored single-cell check. Empty pieces from ",," or a trailing comma
                // become ranges with no corners.
                addrs = Array.ConvertAll(addr.Split(','), s => s.Trim());
            }
            // Areas keep the order of the pieces in the input, with one entry for each piece,
            // empty pieces included.
            foreach (var x in addrs)
            {
                // For "$A$4, $E$3:$F$8, $3:$9", Areas[0] is 1 by 1, Areas[1] ("$E$3:$F$8") is 2
                // by 6, and Areas[2] is wide with Width and Height 0.
                rectRanges.Add(new RectRangeWrapper(x));
            }
        }
    }
}
