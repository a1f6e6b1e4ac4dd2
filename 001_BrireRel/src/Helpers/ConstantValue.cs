/*
 * Holds the app's shared values as static fields of one class: map service addresses and
 * credentials, app identity values, an email pattern, sizes, colors, MessagingCenter message
 * names, Chinese UI and alert texts, and the web service host. Nothing is computed except at type
 * initialization, where the colors are parsed from hex and the page padding picks its top value by
 * platform. Every field is a writable static rather than const or readonly, so a value reassigned
 * at runtime is seen by every later reader. Several values exist twice in different forms and must
 * be kept in step by hand.
 */
using System;
using Xamarin.Forms;

namespace BrireRel.Helpers
{
	public static class ConstantValue
	{
		// 3rd party api
		public static string BAIDU_API = "http://api.map.baidu.com/location/ip";
		/// <summary>
		/// QQ_API is Tencent's map geocoder endpoint, and BAIDU_API above is Baidu's IP-location
		/// endpoint; both are plain HTTP addresses held as strings.
		/// </summary>
		public static string QQ_API = "http://apis.map.qq.com/ws/geocoder/v1/";
		/// <summary>
		/// Credentials for those services: QQ_KEY goes with QQ_API, while BAIDU_KEY and BAIDU_SK
		/// both belong to Baidu.
		/// </summary>
		public static string QQ_KEY = "YOUR_QQ_MAP_KEY";
		public static string BAIDU_KEY = "YOUR_BAIDU_MAP_KEY";
		public static string BAIDU_SK = "YOUR_BAIDU_MAP_SECRET";

		public static string APP_VERSION = "V 1.0";
		/// <summary>
		/// A bare file name with no folder part, so whatever opens the database decides where the
		/// file lives.
		/// </summary>
		public static string LOCAL_DB_NAME = "kx.db3";
		/// <summary>
		/// APP_ROLE is the English role name and APP_ROLE_CHN its Chinese text; they are separate
		/// strings, so changing the role means changing both.
		/// </summary>
		public static string APP_ROLE = "Student";
		public static string APP_ROLE_CHN = "学生";
		/// <summary>
		/// Equals the default cookie name of ASP.NET Identity cookie authentication; a server that
		/// names its cookie otherwise would not match this value.
		/// </summary>
		public static string APP_COOKIE_NAME = ".AspNet.ApplicationCookie";

		public static string EMAIL_PATTERN = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
		/// <summary>
		/// Six characters; none of the verification hint or alert texts below states a length, so
		/// changing this needs no label change.
		/// </summary>
		public static int VERIFY_CODE_LENGTH = 6;
		/// <summary>
		/// Chinese month and year suffixes for a number, for example 3 followed by
		/// LABEL_CHINESE_MONTH gives 3月.
		/// </summary>
		public static string LABEL_CHINESE_MONTH = "月";
		public static string LABEL_CHINESE_YEAR = "年";
	    /// <summary>
	    /// Font sizes as doubles, from 20 down to 7; SIZE_EXTRA_MEDIUM at 14 sits between LARGE at
	    /// 16 and MEDIUM at 12, not above LARGE.
	    /// </summary>
	    public static double SIZE_EXTRA_LARGE = 20;
        public static double SIZE_LARGE = 16;
		public static double SIZE_EXTRA_MEDIUM = 14;
		public static double SIZE_MEDIUM = 12;
        public static double SIZE_SMALL = 9;
		public static double SIZE_EXTRA_SMALL = 7;

		/// <summary>
		/// Border widths in steps of two: 2, 4 and 6.
		/// </summary>
		public static int BORDER_SIZE_THIN = 2;
		public static int BORDER_SIZE_THICK = 4;
		public static int BORDER_SIZE_EXTRA_THICK = 6;

		/// <summary>
		/// Spacing and padding each have a smaller variant: 15 and 5 for spacing, 15 and 8 for
		/// padding.
		/// </summary>
		public static int CONTROL_SPACING = 15;
		public static int CONTROL_SPACING_SMALL = 5;

		public static int PADDING_VALUE = 15;
		public static int PADDING_VALUE_SMALL = 8;

        /// <summary>
        /// Thickness takes left, top, right, bottom, and Device.OnPlatform takes its iOS, Android
        /// and Windows Phone values in that order, so only iOS pages get a top of 20. The platform
        /// is checked once, when this class is first used.
        /// </summary>
        public static Thickness PAGE_PADDING = new Thickness(0, Device.OnPlatform<int>(20, 0, 0), 0, 0);
        /// <summary>
        /// Uses the literal 15 rather than PADDING_VALUE, so changing PADDING_VALUE leaves this at
        /// 15 on the left, top and right.
        /// </summary>
        public static Thickness PADDING_NO_BOTTOM = new Thickness(15, 15, 15, 0);
	    /// <summary>
	    /// Thirty seconds, held as a TimeSpan rather than a number of seconds.
	    /// </summary>
	    public static TimeSpan REQUEST_TIME_OUT = TimeSpan.FromSeconds(30);

	    /// <summary>
	    /// Two different separators: ';' for joined strings and ',' for joined image URLs. Both are
	    /// char, so they go straight into string.Split; for example "a.png,b.png" split on
	    /// IMAGE_URL_SEPARATER gives two parts.
	    /// </summary>
	    public static char STRING_SEPARATER = ';';
	    /// <summary>
	    /// Includes the leading dot, so it is appended to a name as is: photo plus this gives
	    /// photo.png.
	    /// </summary>
	    public static string IMAGE_EXTENSION = ".png";
	    public static char IMAGE_URL_SEPARATER = ',';

		/// <summary>
		/// Style names held as strings; every value differs, so no two of these constants name the
		/// same style.
		/// </summary>
		public static string BUTTON_STYLE = "BramevioButtonStyle";
		public static string SUBJECT_LABEL_STYLE = "BramevioSubjectLableStyle";
		public static string SUBJECT_FRAME_STYLE = "BramevioSubjectFrameStyle";
		public static string HOME_ENTRY_STYLE = "BramevioHomeEntryStyle";
		public static string THEME_BUTTON_STYLE = "BramevioThemeButtonStyle";
		public static string THEME_BUTTON_BLUE_STYLE = "BramevioThemeButtonBlueStyle";
		public static string THEME_SWITCH_STYLE = "BramevioThemeSwitchStyle";
		public static string THEME_ROW_STYLE = "BramevioThemeRowStyle";
		public static string THEME_LABEL_STYLE = "BramevioThemeLabelStyle";

        #region color theme
        /// <summary>
        /// Hex strings are given without a leading '#'. TOP_BAR_COLOR and PAGE_COLOR hold the same
        /// value but are separate fields, so either can change without the other.
        /// </summary>
        public static Color TOP_BAR_COLOR = Color.FromHex("FD917A");
		public static Color NAVIGATION_BAR_COLOR = Color.FromHex("FBEFDA");
		public static Color PAGE_COLOR = Color.FromHex("FD917A");

		public static Color BLOCK_BLUE = Color.FromHex("A5C6EF");
		public static Color BLOCK_YELLOW = Color.FromHex("FBDE86");
		public static Color BLOCK_PINK = Color.FromHex("FFA3BD");
		public static Color BLOCK_GREEN = Color.FromHex("9EDFCD");

		/// <summary>
		/// Close to TOP_BAR_COLOR but not equal: FF9177 against FD917A.
		/// </summary>
		public static Color THEME_COLOR = Color.FromHex("FF9177");
		public static Color TEXT_BLUE = Color.FromHex("1475D1");
		public static Color TEXT_GRAY = Color.FromHex("AAAAAA");
		public static Color TEXT_LESS_DARK_GRAY = Color.FromHex("7B7F7D");
		public static Color TEXT_DARK_GRAY = Color.FromHex("666666");
		public static Color TEXT_GREEN = Color.FromHex("6DC9AD");
		public static Color TEXT_RED = Color.Red;
		public static Color TEXT_WHITE = Color.White;
		public static Color TEXT_BLACK = Color.Black;

		public static Color BG_LIGHT_GRAY = Color.FromHex("F5F5F5");
		public static Color BG_DARK_GRAY = Color.FromHex("4A4A4A");
		public static Color BG_LIGHT_GREEN = Color.FromHex("DBFBEA");
		public static Color BG_WHITE = Color.White;
		public static Color BORDER_GRAY = Color.FromHex("585858");
		public static Color GRAY_LINE = Color.FromHex ("CCCCCC");
		public static Color BG_MESSAGE = Color.FromHex("72A6E6");
		public static Color TEXT_DARK_GREEN = Color.FromHex("3A9D7F");
		public static Color TEXT_LIGHT_GRAY = Color.FromHex("C7C7C7");
		public static Color TEXT_ORANGE = Color.FromHex("F5A623");
		public static Color TEXT_PINK = Color.FromHex("F76C8A");
		public static Color BG_GRAY = Color.FromHex("E5E5E5");

		/// <summary>
		/// THEME_COLOR again as 0 to 255 components: hex FF, 91, 77 are 255, 145, 119. Editing one
		/// form does not update the other.
		/// </summary>
		public static int TEXT_THEME_R = 255;
		public static int TEXT_THEME_G = 145;
		public static int TEXT_THEME_B = 119;

		/// <summary>
		/// 109, 201, 173 are hex 6D, C9, AD, the components of TEXT_GREEN.
		/// </summary>
		public static int TEXT_THEME_GREEN_R = 109;
		public static int TEXT_THEME_GREEN_G = 201;
		public static int TEXT_THEME_GREEN_B = 173;

		/// <summary>
		/// 123, 164, 217 match none of the hex colors in this class, so they have no Color field to
		/// keep in step with.
		/// </summary>
		public static int TEXT_THEME_BLUE_R = 123;
		public static int TEXT_THEME_BLUE_G = 164;
		public static int TEXT_THEME_BLUE_B = 217;

		/// <summary>
		/// 251, 239, 218 are hex FB, EF, DA, the components of NAVIGATION_BAR_COLOR.
		/// </summary>
		public static int NAVBAR_COLOR_R = 251;
		public static int NAVBAR_COLOR_G = 239;
		public static int NAVBAR_COLOR_B = 218;
		#endregion

		#region  MessagingCenter keys
		/// <summary>
		/// MessagingCenter message names: a subscriber only hears a send made with the same string,
		/// so both sides should use these fields rather than retyped text. Every value in this
		/// region is distinct, so no two messages share a name.
		/// </summary>
		public static string MODAL_DRAWING_CLOSED = "Modal_Drawing_Closed";
		public static string MODAL_DRAWING_DELETE = "Modal_Drawing_Delete";
		public static string MODAL_DRAWING_SAVE = "Modal_Drawing_Save";
		public static string MSG_EXAM_SUBMITTED = @"msg_exam_submitted";
		public static string MSG_NAVIGATE_TO_QUESTION_DETAIL = @"msg_navigation_to_question_detail";
		public static string MSG_QUESTION_TRUEFALSE = @"msg_question_truefalse";
		public static string MSG_QUESTION_SINGLE_SELECTION = @"msg_question_single_selection";
		public static string MSG_QUESTION_MULTIPLE_SELECTION = @"msg_question_multiple_selection";
		public static string MSG_QUESTION_SELECT_PIC = @"msg_question_select_pic";
		public static string MSG_QUESTION_ANSWER_CARD_ID = @"msg_question_answer_card_id";
		public static string MSG_QUESTION_ANSWER_DETAIL_ID = @"msg_question_answer_detail_id";
		public static string MSG_QUESTION_ANSWER_RESULT = @"msg_question_answer_result";
		public static string MSG_QUESTION_TYPE_DELETE = @"msg_question_type_delete";
		public static string MSG_QUESTION_TYPE_EDIT = @"msg_question_type_edit";
		public static string MSG_EDIT_NAME = @"msg_edit_name";
		public static string MSG_EDIT_GENDER = @"msg_edit_gender";
		public static string MSG_POP_PAGE = @"msg_pop_page";
		public static string MSG_EDIT_SCHOOL = @"msg_edit_school";
		public static string MSG_EDIT_CLASS = @"msg_edit_class";
		public static string MSG_EDIT_GRADE = @"msg_edit_grade";
		public static string MSG_EDIT_SUBJECT = @"msg_edit_subject";
		public static string MSG_EDIT_ANSWERCARD = @"msg_edit_answercard";
		public static string MSG_SUBMIT_ANSWERCARD = @"msg_submit_answercard";
		public static string MSG_REDIRECT_MESSAGE = @"msg_redirect_message";
		public static string MSG_REDIRECT_EXAM = @"msg_redirect_exam";
		public static string MSG_REDIRECT_CREATE_EXAM = @"msg_redirect_create_exam";
		public static string MSG_REFRESH_MESSAGE = @"msg_refresh_message";
		public static string MSG_MESSAGE_ID = @"msg_message_id";
		public static string MSG_REFRESH_FAVOURITE_LIST = @"msg_refresh_favourite_list";
		public static string MSG_REMOVE_FAVOURITE_LIST = @"msg_remove_favourite_list";
		public static string MSG_GPS_RETURN_LOCATION = @"msg_gps_return_location";
	    public static string MSG_EXIT_HOME_PAGE = @"msg_exit_home_page";
		public static string MSG_CHANGE_QUESTION_COUNT = @"msg_change_question_count";
		public static string MSG_CHANGE_QUESTION_SCORE = @"msg_change_question_score";
		public static string MSG_REMOVE_EXAM_QUESTION = @"msg_remove_exam_question";
		public static string MSG_EXAM_ACTION_FIRST = @"msg_exam_action_first";
		public static string MSG_EXAM_ACTION_SECOND = @"msg_exam_action_second";
		public static string MSG_EXAM_ACTION_THIRD = @"msg_exam_action_third";
		public static string MSG_EXAM_ACTION_FOURTH = @"msg_exam_action_fourth";
		/// <summary>
		/// A key of Application.Current.Properties: true when the class detail must load again.
		/// </summary>
		public static string REFRESH_FLAG = @"refresh_flag";
		#endregion        
        
		#region sizes & UI dimensions
		/// <summary>
		/// A delay in milliseconds as an int, the unit Task.Delay(int) takes.
		/// </summary>
		public static int TASK_DELAY_MILLISECOND = 200;
		/// <summary>
		/// List row heights: 50, or 40 for the small variant.
		/// </summary>
		public static int LIST_VIEW_CELL_HEIGHT = 50;
		public static int LIST_VIEW_CELL_HEIGHT_SMALL = 40;
		public static int NAV_BAR_HEIGHT = 44;
		public static int ICON_HEIGHT = 20;
		/// <summary>
		/// A nav bar image of 36 fits inside the 44-high nav bar with 8 to spare.
		/// </summary>
		public static int NAV_BAR_IMAGE_HEIGHT = 36;
		public static int HOME_ICON_HEIGHT = 100;
	    public static int USER_ICON_HEIGHT = 60;
		public static int USER_ICON_HEIGHT_LARGE = 80;
		public static int ENTRY_WIDTH = 250;
		public static int ENTRY_HEIGHT = 30;
        public static int BUTTON_HEIGHT_LARGE = 50;
		public static int BUTTON_HEIGHT = 40;
		public static int BUTTON_HEIGHT_SMALL = 30;
		public static int BUTTON_WIDTH_SMALL = 50;
		public static int TITLE_LINE_HEIGHT = 40;
		public static int ROW_HEIGHT = 35;
		public static int UPLOAD_IMAGE_HEIGHT = 960;
		public static int ANSWER_LIST_HEITH= 70;
		public static int ANSWER_RESULT_LIST_HEITH= 100;
		public static int IMAGE_LIST_HEIGHT = 80;
		/// <summary>
		/// An image list area 80 high and 40 wide, twice as tall as it is wide.
		/// </summary>
		public static int IMAGE_LIST_WIDTH = 40;
		/// <summary>
		/// Result square sides come in three sizes, 36, 48 and 60, with the extra large one listed
		/// after MESSAGE_LIST_HEIGHT.
		/// </summary>
		public static int RESULT_SQUARE_HEIGHT_SMALL = 36;
		public static int RESULT_SQUARE_HEIGHT_LARGE = 48;
		public static int MESSAGE_LIST_HEIGHT = 20;
		public static int RESULT_SQUARE_HEIGHT_EXTRA_LARGE = 60;
		public static int BUTTON_WIDTH = 120;
		/// <summary>
		/// A user's icon with his name below it.
		/// </summary>
		public static int USER_ICON_LIST_HEIGHT = 90;
		/// <summary>
		/// The tiles of the class pages; an option tile adds the selection dot above its block.
		/// </summary>
		public static int MYCLASS_BLOCK_HEIGHT = 80;
		public static int MYCLASS_BLOCK_WIDTH = 150;
		/// <summary>
		/// An option tile is 120 high, 40 more than the plain 80-high block, with the same width of
		/// 150; the pending member block is wider at 260.
		/// </summary>
		public static int MYCLASS_BLOCK_OPTION_HEIGHT = 120;
		public static int PENDING_MEMBER_BLOCK_WIDTH = 260;
		#endregion
        
		#region labels
		/// <summary>
		/// Chinese UI texts. Some names share one text, such as LABEL_NEW_ANSWER_SHEET and
		/// LABEL_ANSWERCARD_NEW, so code that compares displayed text cannot tell those fields
		/// apart.
		/// </summary>
		public static string LABEL_BACK = "返回";
	    public static string LABEL_NEXT = "下一步";
        public static string LABEL_PREVIOUS = "前一步";
		public static string LABEL_PENDING_EXAMS = "待参加的考试";
		public static string LABEL_COMPELETED_EXAMS = "已结束的考试";
		public static string LABEL_PENDING_HOMEWORKS = "待参加的作业";
		public static string LABEL_COMPELETED_HOMEWORKS = "已完成的作业";
		public static string LABEL_PENDING_EXAMS_HOMEWORKS = "待完成的考试/作业";
		public static string LABEL_USERNAME = "用户名";
		public static string LABEL_PASSWORD = "密码";
		public static string LABEL_LOGIN = "登陆";
		public static string LABEL_REGISTER = "注册账号";
		public static string LABEL_FORGOT_PASSWORD = "忘记密码？";
		public static string LABEL_PASSWORD_RULE = "含有字母和数字";
		/// <summary>
		/// Only a hint: EMAIL_PATTERN is the only pattern in this class, and nothing here checks
		/// for eleven digits.
		/// </summary>
		public static string LABEL_ENTER_CELLNUMBER = "请填写11位手机号";
		public static string LABEL_ENTER_ACCOUNTNAME = "请填写用户名";
		public static string LABEL_ENTER_PASSWORD = "请输入登陆密码";
		public static string LABEL_VERIFY_CODE = "验证码";
		public static string LABEL_RETRIEVE_VERIFY_CODE = "获取验证码";
		public static string LABEL_JOIN_CLASS = "加入班级";
		public static string LABEL_ENTER_CLASS_NUMBER = "请输入班级号";
		public static string LABEL_JOIN_REQUEST = "申请加入";
		public static string LABEL_SETTING = "通用设置";
		public static string LABEL_ASSIGNMENT_NOTIFICATION = "作业提醒";
		public static string LABEL_ABOUT = "关于";
		public static string LABEL_CHANGE_PASSWORD = "修改密码";
		public static string LABEL_PERSON_INFO = "个人资料";
		public static string LABEL_FURTHER_INFORMATION = "完善资料";
		public static string LABEL_TAKE_PHOTO = "设置头像";
		public static string LABEL_CHANGE_NAME = "更改姓名";
		public static string LABEL_CHANGE_GENDER = "更改性别";
		public static string LABEL_SAVE = "保存";
		public static string LABEL_CHANGE_AREA = "选择地区";
		public static string LABEL_CHANGE_CITY = "选择城市";
		public static string LABEL_CHANGE_SCHOOL = "选择学校";
		public static string LABEL_CHANGE_GRADE = "选择年级";
		public static string LABEL_CHANGE_CLASS = "选择班级";
		public static string LABEL_CHANGE_SUBJECT = "选择科目";
		public static string LABEL_CHANGE_PROVINCE = "选择省份";
		public static string LABEL_CURRENT_LOCATION = "当前地址";
		public static string LABEL_GPS_LOCATION = "GPS定位位置：";
		public static string LABEL_GPS_LOADING = "定位中...";
		public static string LABEL_ALL_AREA = "全部地区：";
		public static string LABEL_RETRIEVE_PASSWORD = "找回密码";
		public static string LABEL_CONFIRM = "确定";
		public static string LABEL_CONFIRM_PASSWORD = "请确认密码";
		public static string LABEL_ENTER_PASSWORD_SHORT = "请输入密码";
		public static string LABEL_MODIFY_CELL = "更换手机号";
		public static string LABEL_VERSION_CELL = "当前版本";
	    public static string LABEL_EXIT = "退出";
	    public static string LABEL_GPS_NOT_WORKING = "无法定位";
	    public static string LABEL_EXAM_STATISTICS = "个人成绩学期统计";
	    public static string LABEL_NEXT_QUESTION = "后一题";
	    public static string LABEL_PREVIOUS_QUESTION = "前一题";
	    public static string LABEL_MY_ANSWER_SHEET = "我的答题卡";
	    public static string LABEL_NEW_ANSWER_SHEET = "新建答题卡";
	    public static string LABEL_MY_ANSWER_FAVOURITE = "收藏";
	    public static string LABEL_MY_ANSWER_LEARNED = "已掌握";
	    /// <summary>
	    /// Weekday names are separate fields, not an array, so mapping a DayOfWeek value to one
	    /// takes an explicit switch or table.
	    /// </summary>
	    public static string LABEL_MONDAY = "周一";
	    public static string LABEL_TUESDAY = "周二";
	    public static string LABEL_WEDNESDAY = "周三";
	    public static string LABEL_THURSDAY = "周四";
	    public static string LABEL_FRIDAY = "周五";
	    public static string LABEL_SATURDAY = "周六";
	    public static string LABEL_SUNDAY = "周日";
	    public static string LABEL_SELECT_PIC = "选择图片";
	    public static string LABEL_SELECT_HAND_WRITING = "手写输入";
	    public static string LABEL_START_EXAM = "开始答题";
	    public static string LABEL_SUBMITTED_EXAM = "已收卷";
	    public static string LABEL_CORRECT_PERCENTAGE = "正确率";
	    public static string LABEL_EXAM_MISSED = "未做答";
	    public static string LABEL_EXAM_SUBMITTED = "已提交";
	    public static string LABEL_SUBMIT_EXAM = "交卷";
	    public static string LABEL_ANSWER_TRUE = "对";
	    public static string LABEL_ANSWER_FALSE = "错";
	    /// <summary>
	    /// DISTINCTION and PASS end in a space and FAIL does not; the spaces are part of the
	    /// values, so any equality test against them must include the space.
	    /// </summary>
	    public static string LABEL_EXAM_DISTINCTION = "优秀 ";
	    public static string LABEL_EXAM_PASS = "及格 ";
	    public static string LABEL_EXAM_FAIL = "不及格";
	    public static string LABEL_CANCEL= "取消";
	    public static string LABEL_SUBMIT_EXAM_NOTIFICATION = "你还有题目没有答题， 确定要提交吗？";
	    public static string LABEL_ANSWERCARD_NAME = "名称:";
	    public static string LABEL_ANSWERCARD_DESCRIPTION = "描述:";
	    public static string LABEL_ANSWERCARD_MINUTES = "计时:";
	    public static string LABEL_ANSWERCARD_QUESTIONTYPE = "题型:";
	    public static string LABEL_ANSWERCARD_ADD_QUESTIONTYPE = "添加题型";
	    public static string LABEL_HOUR = "小时";
	    public static string LABEL_MINUTE = "分钟";
	    public static string LABEL_QUESTION_COUNT = "题目数量:";
	    public static string LABEL_QUESTION_VALUE = "每题分值:";
	    public static string LABEL_QUESTION_ADD = "添加";
	    public static string LABEL_ANSWERCARD_NEW = "新建答题卡";
	    public static string LABEL_ANSWERCARD_SUBMIT = "提交";
	    public static string LABEL_ANSWERCARD_TOTAL_SCORE = "总分";
	    public static string LABEL_ANSWERCARD = "答题卡";
	    /// <summary>
	    /// LABEL_ANSWERCARD_ADD equals LABEL_QUESTION_ADD and LABEL_ANSWERCARD_EDIT equals
	    /// LABEL_EXAM_EDIT, as 添加 and 编辑.
	    /// </summary>
	    public static string LABEL_ANSWERCARD_ADD = "添加";
	    public static string LABEL_ANSWERCARD_EDIT = "编辑";
	    public static string LABEL_INCORRECT_ANSWER = "错题本";
	    /// <summary>
	    /// Same text as LABEL_MY_ANSWER_LEARNED.
	    /// </summary>
	    public static string LABEL_QUESTION_UNDERSTOOD = "已掌握";
	    public static string LABEL_DATE = "时间";
	    public static string LABEL_EXAM = "考试";
	    public static string LABEL_KNOWLEDGE = "知识点";
	    public static string LABEL_NAME = "姓名:";
	    public static string LABEL_STUDENTNO = "学号:";
	    public static string LABEL_NAME_STUDENTNO= "姓名(学号):";
	    public static string LABEL_GENDER = "性别:";
	    public static string LABEL_LOCATION = "地区:";
	    public static string LABEL_ROLE = "身份:";
	    /// <summary>
	    /// LABEL_CLASS, LABEL_ADDRESS and LABEL_SCHOOL end with two spaces after the colon, unlike
	    /// the other field labels here.
	    /// </summary>
	    public static string LABEL_CLASS = "班级:  ";
	    public static string LABEL_ADDRESS = "地址:  ";
	    public static string LABEL_SCHOOL = "学校:  ";
	    public static string LABEL_GRADE = "年级:";
	    public static string LABEL_MY_MESSAGE = "我的消息";
	    /// <summary>
	    /// The exam list's status labels and row actions. Each action label is matched by text
	    /// against the others sent under the same message, so those must differ.
	    /// </summary>
	    public static string LABEL_EXAM_DRAFT = "草稿";
	    public static string LABEL_EXAM_RELEASED = "已发布";
	    public static string LABEL_EXAM_MARKED = "已批改";
	    public static string LABEL_EXAM_SETUP_ANSWER = "设置答案";
	    /// <summary>
	    /// An equality test keeps 批改 and 完成批改 apart, but a contains test would find 批改 inside 完成批改.
	    /// </summary>
	    public static string LABEL_EXAM_MARK_ANSWER = "批改";
	    public static string LABEL_EXAM_RESULT = "查看成绩";
	    public static string LABEL_EXAM_PUBLISH = "发布";
	    public static string LABEL_EXAM_COLLECT = "收卷";
	    public static string LABEL_EXAM_FINISH_MARK = "完成批改";
	    public static string LABEL_EXAM_DELETE = "删除";
	    public static string LABEL_EXAM_EDIT = "编辑";
	    public static string LABEL_ASSIGNMENT_LIST_ALL = "所有考试/作业";
	    public static string LABEL_EXAM_NAME = "考试名称";
	    public static string LABEL_ASSIGNMENT_QUESTION_TYPE = "题型";
	    public static string LABEL_EXAM_STATUS = "状态";
	    public static string LABEL_EXAM_CREATED_DATE = "创建时间";
	    public static string LABEL_EXAM_ACTION = "操作";
	    public static string LABEL_ASSIGNMENT_SUBMIT_CORRECT_ANSWER = "提交答案";
	    public static string LABEL_PASS_PERCENTAGE = "及格率";
	    public static string LABEL_QUESTION_STUDENT_ANSWER = "学生作答";
	    public static string LABEL_SEGMENT_CLASS = "按班级";
	    public static string LABEL_SEGMENT_GROUP = "按小组";
	    public static string LABEL_CONFIRM_PUBLISH = "确认发布";
	    /// <summary>
	    /// string.Format texts: {0} is the number selected.
	    /// </summary>
	    public static string LABEL_FORMAT_TEXT_SELECTED_CLASS = "已选择{0}个班级";
	    /// <summary>
	    /// For example, string.Format with this text and 2 gives 已选择2个小组.
	    /// </summary>
	    public static string LABEL_FORMAT_TEXT_SELECTED_GROUP = "已选择{0}个小组";
	    public static string LABEL_FORMAT_TEXT_SELECTED_MEMBER = "已选择{0}名成员";
	    public static string LABEL_MY_CLASS = "我的班级";
	    /// <summary>
	    /// Put before a class id on a class tile, and stripped from the tile's text to get the id
	    /// back.
	    /// </summary>
	    public static string LABEL_CLASS_NO = "班级号:";
	    public static string LABEL_CLASS_MEMBER_LIST = "班级成员";
	    public static string LABEL_CLASS_GROUP_LIST = "班级小组";
	    public static string LABEL_KDB_SELECT = "设为课代表";
	    public static string LABEL_ACCEPT = "同意";
	    public static string LABEL_REGECT = "拒绝";
	    public static string LABEL_ADD_GROUP = "添加小组";
	    public static string LABEL_GROUP_CREATE_TITLE = "创建小组";
	    public static string LABEL_GROUP_CREATE_BUTTON = "创建";
	    public static string LABEL_INPUT_GROUP_NAME = "请输入小组名称";

        #endregion

		#region alert messages
		/// <summary>
		/// ALERT_REMINDER, ALERT_INFO, ALERT_SUCCESS and ALERT_ERROR are one- or two-word texts;
		/// the other alert fields are full messages.
		/// </summary>
		public static string ALERT_REMINDER = "提示";
		public static string ALERT_REMINDER_MSG = "您有未完成的考试/作业,是否前去完成！";
		public static string ALERT_REMINDER_SAVE_INFO = "是否要保存个人信息";
		public static string ALERT_REMINDER_NO_SETUP_QUESTION_ANSWER = "还有题目没有设置答案";
		public static string ALERT_REMINDER_NO_STUDENT_IN_CLASS = "这个班级还没有学生";
		/// <summary>
		/// Asked on leaving the answer setup: 是 keeps the exam, 否 deletes it.
		/// </summary>
		public static string ALERT_YESNO_MSG = "是否保留这次考试？ 选否将删除它";
		public static string ALERT_YES = "是";
		public static string ALERT_NO = "否";
		public static string ALERT_CANNOT_CHANGE_SCHOOL = "不能更改学校信息";
		public static string ALERT_CANNOT_CHANGE_AREA = "不能更改地区信息";
		public static string ALERT_INFO = "消息";
		public static string ALERT_INFO_MESSAGE_READ = "通知已被标记为已读";
		public static string ALERT_INFO_PASSWORD_UPDATED = "密码修改成功， 请返回";
		public static string ALERT_INFO_ANSWERCARD_SUBMITTED = "答题卡已经提交给老师";
		public static string ALERT_INFO_JOIN_CLASS_PENDING = "等待加入班级审批";
		public static string ALERT_INFO_CELLPHONE_CHANGED = "手机号修改成功， 请返回";
		public static string ALERT_INFO_EXAM_FREEZED = "收卷成功";
		public static string ALERT_INFO_EXAM_FINISHED = "批改完成， 成绩已发布";
		public static string ALERT_INFO_EXAM_DELETED = "考试已删除";
		public static string ALERT_INFO_EXAM_ANSWER_SAVED = "答案已保存";
		public static string ALERT_SUCCESS = "成功";
		public static string ALERT_SUCCESS_REGISTER = "注册成功";
		public static string ALERT_ERROR = "错误";
		public static string ALERT_ERROR_MSG = "程序发成错误， 请关闭！";
		public static string ALERT_ERROR_UNKNOWN = "未知错误";
		public static string ALERT_ERROR_SERVER = "服务器错误";
		public static string ALERT_ERROR_NETWORK = "不能连接到网络服务器， 请检查网络连接！";
		public static string ALERT_ERROR_ENTER_STUDENT_NAME = "请输入姓名";
		public static string ALERT_ERROR_ENTER_GENDER = "请选择性别";
		public static string ALERT_ERROR_ENTER_AREA = "请选择地区";
		public static string ALERT_ERROR_ENTER_SCHOOL = "请选择学校";
		public static string ALERT_ERROR_ENTER_GRADE = "请选择年级";
		public static string ALERT_ERROR_ENTER_CLASS = "请选择班级";
		public static string ALERT_ERROR_ENTER_USER_NAME = "请输入用户名";
		public static string ALERT_ERROR_ENTER_CELL_NUMBER = "请输入正确的手机号";
		public static string ALERT_ERROR_ENTER_PASSWORD = "请输入密码";
		public static string ALERT_ERROR_ENTER_VERIFY_CODE = "请输入验证码";
		public static string ALERT_ERROR_INCORRECT_VERIFY_CODE = "验证码不正确";
		public static string ALERT_ERROR_INCORRECT_CONFIRM_PASSWORD = "输入密码不一致";
		public static string ALERT_ERROR_SELECT_PIC = "选取照片时出错";
        public static string ALERT_ERROR_EXAM_COLLECTED = "考试已经收卷，不能继续答题";
        public static string ALERT_ERROR_EXAM_MISSED = "考试未做答";
        public static string ALERT_ERROR_ENTER_EXAM_NAME = "请输入考试名称";
        public static string ALERT_ERROR_INVALID_NUMBER = "请输入数字";
        /// <summary>
        /// Covers a zero for either the question count or the per-question score, the values
        /// labelled by LABEL_QUESTION_COUNT and LABEL_QUESTION_VALUE.
        /// </summary>
        public static string ALERT_ERROR_INVALID_ZERO = "题目数量或分值不能为0";
		public static string ALERT_ERROR_ENTER_QUESTION_VALUE = "请输入题目数量和分值";

        #endregion

        #region web service  query parameters

        /// <summary>
        /// WEB_SERVICE_ADDRESS is SERVER_HOST with a path added, but the two are separate literals,
        /// so a host change has to be made in both.
        /// </summary>
        public static string WEB_SERVICE_ADDRESS = "http://schoolservice.example/api";
        public static string SERVER_HOST = "http://schoolservice.example";
        /// <summary>
        /// A Chinese query value; as non-ASCII text it has to be percent-encoded, as UTF-8 bytes,
        /// when placed in a URL.
        /// </summary>
        public static string WEB_SERVICE_PARAMETER_GRADE = "年级";

        #endregion

        public static string PARAMETER_NAVIGATION = "navigation";

		#region exam labels
		/// <summary>
		/// Nine subject names as separate fields; this class has no collection listing them all.
		/// </summary>
		public static string LABEL_SUBJECT_ENGLISH =  "英语";
		public static string LABEL_SUBJECT_CHINESE =  "语文";
		public static string LABEL_SUBJECT_MATH =  "数学";
		public static string LABEL_SUBJECT_PHYSICS = "物理";
		public static string LABEL_SUBJECT_CHEMISTRY = "化学";
		public static string LABEL_SUBJECT_BIOLOGY = "生物";
		public static string LABEL_SUBJECT_POLITICS = "政治";
		public static string LABEL_SUBJECT_HISTORY = "历史";
		public static string LABEL_SUBJECT_GEOGRAPHY = "地理";
        #endregion
	}
}
