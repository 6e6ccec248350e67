-- Master database: the institutions and every login. Loaded by db/setup.sh, which names the
-- institution database in place of INST_DB.
CREATE TABLE IF NOT EXISTS tb_institution (
  i_id INT AUTO_INCREMENT PRIMARY KEY,
  i_name VARCHAR(100) NOT NULL,
  i_database VARCHAR(64) NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS tb_dns_location (
  tb_customer INT NOT NULL,
  tb_ip VARCHAR(100) NOT NULL
);

CREATE OR REPLACE VIEW v_login_all AS
  SELECT v.login_id, v.login_pw, v.user_status, v.tb_no, v.name, v.area, v.user_lv, v.user_range, v.team,
         i.i_id, i.i_name, i.i_database
  FROM INST_DB.v_userlogin AS v JOIN tb_institution AS i ON i.i_database = 'INST_DB';
