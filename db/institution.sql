-- Institution database: staff, places, devices, residents, stays, readings and alarms.

-- staff, logins, menus
CREATE TABLE IF NOT EXISTS tb_user (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_id VARCHAR(20) NOT NULL,
  tb_pw VARCHAR(100) NOT NULL DEFAULT '',
  user_status VARCHAR(1) NOT NULL DEFAULT 'Y',
  tb_area VARCHAR(20) NOT NULL DEFAULT '',
  dep VARCHAR(20) NOT NULL DEFAULT '',
  tb_unit VARCHAR(20) NOT NULL DEFAULT '',
  authority VARCHAR(5) NOT NULL DEFAULT '',
  job_title VARCHAR(20) NOT NULL DEFAULT '',
  user_range VARCHAR(20) NOT NULL DEFAULT '',
  name VARCHAR(50) NOT NULL DEFAULT '',
  entry_date VARCHAR(20),
  tb_tel VARCHAR(30),
  resign_date VARCHAR(20),
  on_the_job VARCHAR(1) NOT NULL DEFAULT 'Y',
  tb_del VARCHAR(1) NOT NULL DEFAULT 'F'
);

CREATE TABLE IF NOT EXISTS login_record (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  login_id VARCHAR(20) NOT NULL,
  login_status VARCHAR(5) NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_usertoken (
  user_no VARCHAR(20) NOT NULL,
  user_id VARCHAR(20) NOT NULL,
  user_token VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_navbar (
  nav_id VARCHAR(10) NOT NULL,
  nav_lv VARCHAR(10) NOT NULL,
  nav_img VARCHAR(100) NOT NULL DEFAULT '',
  nav_name VARCHAR(50) NOT NULL,
  nav_url VARCHAR(200) NOT NULL DEFAULT '',
  user_lv INT NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_project (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  psort VARCHAR(20) NOT NULL,
  pcaption VARCHAR(50) NOT NULL,
  pvalue VARCHAR(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_teamlog (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  team_id VARCHAR(20) NOT NULL,
  tb_type VARCHAR(10) NOT NULL,
  type_no INT NOT NULL
);

-- places, devices, residents, stays
CREATE TABLE IF NOT EXISTS tb_position (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  pst_id VARCHAR(8) NOT NULL,
  pst_name VARCHAR(50),
  pst_build VARCHAR(2) NOT NULL,
  pst_floor VARCHAR(2) NOT NULL,
  pst_room VARCHAR(2) NOT NULL,
  pst_bed VARCHAR(2) NOT NULL,
  pst_prep VARCHAR(50),
  tb_del VARCHAR(1) NOT NULL DEFAULT 'N'
);

CREATE TABLE IF NOT EXISTS tb_device (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_deviceid VARCHAR(30) NOT NULL,
  tb_devicename VARCHAR(50),
  in_date VARCHAR(20),
  room_id VARCHAR(8),
  device_ip VARCHAR(50),
  tb_other VARCHAR(200),
  in_user VARCHAR(50),
  out_user VARCHAR(50),
  out_date VARCHAR(20),
  tb_status VARCHAR(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_daltaloruser (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(50) NOT NULL,
  MR_no VARCHAR(30),
  Pt_id VARCHAR(10) NOT NULL,
  IDnumber VARCHAR(20),
  gender VARCHAR(1),
  borndate VARCHAR(20),
  age VARCHAR(5),
  home VARCHAR(30),
  office VARCHAR(30),
  mobile VARCHAR(30),
  address VARCHAR(200),
  email VARCHAR(100),
  nextofkin VARCHAR(50),
  nextofkin_phone VARCHAR(30),
  record VARCHAR(500),
  status VARCHAR(5) NOT NULL DEFAULT '',
  tb_del VARCHAR(1) NOT NULL DEFAULT 'F'
);

CREATE TABLE IF NOT EXISTS tb_usagelist (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_ipuserid INT NOT NULL,
  tb_deviceid VARCHAR(30) NOT NULL,
  tb_careuser VARCHAR(20) NOT NULL DEFAULT '',
  in_date DATETIME NOT NULL,
  out_date DATETIME,
  tb_userid_in VARCHAR(50),
  tb_userid_out VARCHAR(50),
  tb_status VARCHAR(1) NOT NULL,
  room_id VARCHAR(8) NOT NULL,
  heart_min INT NOT NULL,
  heart_max INT NOT NULL,
  breth_min INT NOT NULL,
  breth_max INT NOT NULL,
  time_leave VARCHAR(10),
  sleep_start VARCHAR(5) NOT NULL,
  sleep_end VARCHAR(5) NOT NULL,
  other_1 VARCHAR(20),
  other_2 VARCHAR(20),
  other_3 VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS tb_default_value (
  tb_name VARCHAR(20) NOT NULL,
  tb_subname VARCHAR(50) NOT NULL DEFAULT '',
  value_max VARCHAR(10),
  value_min VARCHAR(10),
  time_leave VARCHAR(10),
  time_start VARCHAR(5),
  time_end VARCHAR(5),
  other_set VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS tb_news (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_date DATETIME NOT NULL,
  tb_title_a VARCHAR(200) NOT NULL,
  tb_content_a TEXT,
  tb_url VARCHAR(200),
  tb_userid VARCHAR(20),
  tb_status VARCHAR(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS tb_familyUser (
  tb_account VARCHAR(100) NOT NULL,
  tb_password VARCHAR(100) NOT NULL,
  tb_name VARCHAR(50),
  tb_birth VARCHAR(20),
  tb_phone VARCHAR(30),
  tb_address VARCHAR(200)
);

-- readings, events, alarms (written by the bed sensors)
CREATE TABLE IF NOT EXISTS tb_minuteData (
  tb_deviceID VARCHAR(30) NOT NULL,
  tb_devicetime DATETIME NOT NULL,
  tb_heart INT NOT NULL,
  tb_breath INT NOT NULL,
  tb_motion INT NOT NULL,
  PRIMARY KEY (tb_deviceID, tb_devicetime)
);

CREATE TABLE IF NOT EXISTS tb_error (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_deviceID VARCHAR(30) NOT NULL,
  pst_id VARCHAR(8) NOT NULL,
  error_type VARCHAR(20) NOT NULL,
  error_value VARCHAR(20),
  event_no VARCHAR(30),
  tb_datetime DATETIME NOT NULL,
  p_status VARCHAR(1) NOT NULL DEFAULT 'N',
  p_datetime DATETIME,
  p_userno VARCHAR(20),
  p_user VARCHAR(50),
  tb_del VARCHAR(1) NOT NULL DEFAULT 'F'
);

CREATE TABLE IF NOT EXISTS tb_settingerror (
  tb_no INT AUTO_INCREMENT PRIMARY KEY,
  tb_deviceID VARCHAR(30) NOT NULL,
  pst_id VARCHAR(8) NOT NULL,
  main_type VARCHAR(10) NOT NULL,
  event_no VARCHAR(30),
  tb_datetime DATETIME NOT NULL,
  p_status VARCHAR(1) NOT NULL DEFAULT 'N',
  p_datetime DATETIME,
  p_userno VARCHAR(20),
  p_user VARCHAR(50),
  tb_del VARCHAR(1) NOT NULL DEFAULT 'F'
);

-- views
CREATE OR REPLACE VIEW v_userlogin AS
  SELECT u.tb_id AS login_id, u.tb_pw AS login_pw, u.authority AS user_lv, u.user_range, t.team_id AS team, u.name,
         u.tb_no, u.user_status, u.tb_area AS area
  FROM tb_user AS u LEFT JOIN tb_teamlog AS t ON t.tb_type = 'member' AND t.type_no = u.tb_no
  WHERE u.user_status <> 'N';

CREATE OR REPLACE VIEW v_usertoken AS
  SELECT u.tb_id, k.user_token, u.tb_area AS area, COALESCE(t.team_id, 'all') AS team
  FROM tb_usertoken AS k JOIN tb_user AS u ON u.tb_id = k.user_id
  LEFT JOIN tb_teamlog AS t ON t.tb_type = 'member' AND t.type_no = u.tb_no;

CREATE OR REPLACE VIEW v_userlog AS
  SELECT pvalue AS table_device, MIN(pcaption) AS table_project FROM tb_project GROUP BY pvalue;

CREATE OR REPLACE VIEW v_teamtype AS
  SELECT t.tb_no AS teamlog_no, 'member' AS tb_type, t.team_id, u.tb_no AS select_id, u.tb_id AS type_id, u.name
  FROM tb_user AS u LEFT JOIN tb_teamlog AS t ON t.tb_type = 'member' AND t.type_no = u.tb_no
  WHERE u.user_status <> 'N'
  UNION ALL
  SELECT t.tb_no, 'room', t.team_id, p.tb_no, p.pst_id, p.pst_name
  FROM tb_position AS p LEFT JOIN tb_teamlog AS t ON t.tb_type = 'room' AND t.type_no = p.tb_no
  WHERE p.tb_del <> 'Y' AND p.pst_room <> '00' AND p.pst_bed = '00';

CREATE OR REPLACE VIEW v_position_fordp AS
  SELECT pst_id, pst_name, pst_prep,
         CASE WHEN pst_floor = '00' AND pst_room = '00' AND pst_bed = '00' THEN 'area'
              WHEN pst_room = '00' AND pst_bed = '00' THEN 'floor'
              WHEN pst_bed = '00' THEN 'room' ELSE 'bed' END AS area
  FROM tb_position WHERE tb_del <> 'Y';

CREATE OR REPLACE VIEW v_room_mapping AS
  SELECT p.pst_id, p.pst_name AS room_id, d.tb_deviceid AS deviceID
  FROM tb_position AS p LEFT JOIN tb_device AS d ON d.room_id = p.pst_id AND d.tb_status = 'Y'
  WHERE p.tb_del <> 'Y' AND p.pst_bed <> '00';

CREATE OR REPLACE VIEW v_userrecord AS
  SELECT p.pst_id, p.pst_name, r.name, r.gender, u.tb_careuser, u.tb_ipuserid, d.tb_deviceid,
         COALESCE(m.tb_motion, 0) AS tb_motion, COALESCE(m.tb_heart, 0) AS tb_heart, COALESCE(m.tb_breath, 0) AS tb_breath,
         COALESCE(u.heart_min, 0) AS heart_min, COALESCE(u.heart_max, 0) AS heart_max,
         COALESCE(u.breth_min, 0) AS breth_min, COALESCE(u.breth_max, 0) AS breth_max,
         CASE WHEN u.tb_no IS NULL THEN '' ELSE r.status END AS status
  FROM tb_position AS p JOIN tb_device AS d ON d.room_id = p.pst_id AND d.tb_status = 'Y'
  LEFT JOIN tb_usagelist AS u ON u.room_id = p.pst_id AND u.tb_status = 'Y'
  LEFT JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_minuteData AS m ON m.tb_deviceID = d.tb_deviceid
    AND m.tb_devicetime = (SELECT MAX(tb_devicetime) FROM tb_minuteData WHERE tb_deviceID = d.tb_deviceid)
  WHERE p.tb_del <> 'Y';

CREATE OR REPLACE VIEW v_userhistory AS
  SELECT d.datelist, d.tb_devicetime, d.count, d.tb_deviceid, u.tb_ipuserid, u.tb_ipuserid AS tb_no, u.room_id,
         p.pst_id, p.pst_name, u.heart_min, u.heart_max, u.breth_min, u.breth_max, u.time_leave,
         u.sleep_start, u.sleep_end, u.other_1, u.other_2, u.other_3
  FROM (SELECT tb_deviceID AS tb_deviceid, DATE_FORMAT(MIN(tb_devicetime), '%Y-%m-%d') AS datelist,
               MAX(tb_devicetime) AS tb_devicetime, COUNT(*) AS count
        FROM tb_minuteData GROUP BY tb_deviceID, DATE(tb_devicetime)) AS d
  LEFT JOIN tb_usagelist AS u ON u.tb_deviceid = d.tb_deviceid AND DATE(u.in_date) <= d.datelist
    AND (u.out_date IS NULL OR DATE(u.out_date) >= d.datelist)
  LEFT JOIN tb_position AS p ON p.pst_id = u.room_id;

CREATE OR REPLACE VIEW v_bodyLog AS
  SELECT DATE_FORMAT(m.tb_devicetime, '%Y-%m-%d') AS 日期, DATE_FORMAT(m.tb_devicetime, '%H:%i:%s') AS 時間,
         p.pst_name AS 床號, m.tb_deviceID AS 設備ID, r.name AS 姓名, r.gender AS 性別,
         m.tb_heart AS 心率, m.tb_breath AS 呼吸, m.tb_motion AS 體動
  FROM tb_minuteData AS m
  LEFT JOIN tb_usagelist AS u ON u.tb_deviceid = m.tb_deviceID AND DATE(u.in_date) <= DATE(m.tb_devicetime)
    AND (u.out_date IS NULL OR DATE(u.out_date) >= DATE(m.tb_devicetime))
  LEFT JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_position AS p ON p.pst_id = u.room_id;

CREATE OR REPLACE VIEW v_eventLog AS
  SELECT DATE_FORMAT(e.tb_datetime, '%Y-%m-%d') AS 日期, DATE_FORMAT(e.tb_datetime, '%H:%i:%s') AS 時間,
         p.pst_name AS 床號, e.tb_deviceID AS 設備ID, r.name AS 姓名, r.gender AS 性別,
         CASE e.main_type WHEN 'leave' THEN '離床' WHEN 'roll' THEN '翻身' ELSE '拍痰' END AS 事件
  FROM tb_settingerror AS e
  LEFT JOIN tb_position AS p ON p.pst_id = e.pst_id
  LEFT JOIN tb_usagelist AS u ON u.tb_deviceid = e.tb_deviceID AND u.room_id = e.pst_id AND u.in_date <= e.tb_datetime
    AND (u.out_date IS NULL OR u.out_date >= e.tb_datetime)
  LEFT JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid;

CREATE OR REPLACE VIEW v_errorlog AS
  SELECT e.tb_deviceID AS 設備, r.name AS 姓名, r.gender AS 性別, e.tb_datetime AS 事件時間,
         m.tb_heart AS 心率, m.tb_breath AS 呼吸, m.tb_motion AS 體動,
         CONCAT(u.heart_min, '~', u.heart_max) AS 心率設定值, CONCAT(u.breth_min, '~', u.breth_max) AS 呼吸設定值,
         e.error_type AS 事件, e.p_status AS 處理狀態, e.p_user AS 處理人員
  FROM tb_error AS e
  LEFT JOIN tb_usagelist AS u ON u.tb_deviceid = e.tb_deviceID AND u.room_id = e.pst_id AND u.in_date <= e.tb_datetime
    AND (u.out_date IS NULL OR u.out_date >= e.tb_datetime)
  LEFT JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_minuteData AS m ON m.tb_deviceID = e.tb_deviceID AND m.tb_devicetime =
    (SELECT MAX(tb_devicetime) FROM tb_minuteData WHERE tb_deviceID = e.tb_deviceID AND tb_devicetime <= e.tb_datetime);

CREATE OR REPLACE VIEW v_alarmshow AS
  SELECT 'body' AS main_type, e.tb_no, e.pst_id, p.pst_name AS room_id, r.name, u.tb_careuser, e.tb_deviceID AS tb_deviceid,
         m.tb_devicetime, m.tb_heart, m.tb_breath, u.heart_min, u.heart_max, u.breth_min, u.breth_max,
         IF(e.p_status = 'Y', 'HIDE', 'SHOW') AS Action
  FROM tb_error AS e
  JOIN tb_usagelist AS u ON u.tb_deviceid = e.tb_deviceID AND u.room_id = e.pst_id AND u.tb_status = 'Y'
  JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_position AS p ON p.pst_id = e.pst_id
  LEFT JOIN tb_minuteData AS m ON m.tb_deviceID = e.tb_deviceID AND m.tb_devicetime =
    (SELECT MAX(tb_devicetime) FROM tb_minuteData WHERE tb_deviceID = e.tb_deviceID AND tb_devicetime <= e.tb_datetime)
  WHERE e.tb_no = (SELECT MAX(tb_no) FROM tb_error WHERE tb_deviceID = e.tb_deviceID AND pst_id = e.pst_id);

CREATE OR REPLACE VIEW v_settingshow AS
  SELECT e.main_type, e.tb_no, e.pst_id, p.pst_name AS room_id, r.name, u.tb_careuser, e.tb_deviceID AS tb_deviceid,
         IF(e.p_status = 'Y', 'HIDE', 'SHOW') AS Action
  FROM tb_settingerror AS e
  JOIN tb_usagelist AS u ON u.tb_deviceid = e.tb_deviceID AND u.room_id = e.pst_id AND u.tb_status = 'Y'
  JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_position AS p ON p.pst_id = e.pst_id
  WHERE e.main_type IN ('roll', 'sputum') AND e.tb_no =
    (SELECT MAX(tb_no) FROM tb_settingerror WHERE tb_deviceID = e.tb_deviceID AND pst_id = e.pst_id AND main_type = e.main_type);

CREATE OR REPLACE VIEW v_statusshow AS
  SELECT e.main_type, e.tb_no, e.pst_id, p.pst_name AS room_id, r.name, u.tb_careuser, e.tb_deviceID AS tb_deviceid,
         e.tb_datetime AS 離床時間, e.p_datetime, IF(e.p_status = 'Y', 'HIDE', 'SHOW') AS Action,
         IF(u.tb_no IS NULL, 'out', 'in') AS in_out
  FROM tb_settingerror AS e
  LEFT JOIN tb_usagelist AS u ON u.tb_deviceid = e.tb_deviceID AND u.room_id = e.pst_id AND u.tb_status = 'Y'
  LEFT JOIN tb_daltaloruser AS r ON r.tb_no = u.tb_ipuserid
  LEFT JOIN tb_position AS p ON p.pst_id = e.pst_id
  WHERE e.main_type = 'leave' AND e.tb_no =
    (SELECT MAX(tb_no) FROM tb_settingerror WHERE tb_deviceID = e.tb_deviceID AND pst_id = e.pst_id AND main_type = 'leave');
