-- Lookup, default and menu data of a new institution database.
INSERT INTO tb_project (psort, pcaption, pvalue) VALUES
  ('dep', '管理部', 'mana'), ('dep', '護理部', 'nurse'),
  ('title_n', '護理師', 'rn'), ('title_n', '照服員', 'cw'), ('unit', '第一單位', '01'),
  ('settings', '翻身', 'roll'), ('settings', '拍痰', 'sputum');

INSERT INTO tb_default_value (tb_name, tb_subname, value_max, value_min, time_leave, time_start, time_end, other_set) VALUES
  ('heart', '心率', '100', '60', '600', '22:00', '06:00', ''),
  ('breath', '呼吸', '24', '12', '600', '22:00', '06:00', '');

INSERT INTO tb_navbar (nav_id, nav_lv, nav_img, nav_name, nav_url, user_lv) VALUES
  ('1', '0', 'home', '首頁', '/home', 9),
  ('2', '0', 'settings', '系統管理', '', 1),
  ('2', '1', '', '人員管理', '/employee', 1),
  ('2', '2', '', '住民管理', '/patient', 1),
  ('2', '21', '', '入住紀錄', '/patientlog', 1),
  ('2', '3', '', '設備管理', '/devices', 0),
  ('3', '0', 'chart', '生理紀錄', '/charts', 9);
