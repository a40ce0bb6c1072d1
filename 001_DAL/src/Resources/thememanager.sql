-- Schema and default rows of the template database (Resources/thememanager.db, built from this
-- file with sqlite3) that Dal.Create writes out on first start.
CREATE TABLE properties (property_name TEXT PRIMARY KEY, value TEXT);
INSERT INTO properties VALUES ('theme_manager_version', '1.0');

CREATE TABLE theme_manager_settings (category_name TEXT, param_name TEXT, value TEXT,
    PRIMARY KEY (category_name, param_name));
INSERT INTO theme_manager_settings VALUES ('general', 'periodic_update', 'Every time');
INSERT INTO theme_manager_settings VALUES ('general', 'automatically_download', 'False');
INSERT INTO theme_manager_settings VALUES ('general', 'notify_theme_manager', 'True');
INSERT INTO theme_manager_settings VALUES ('general', 'last_update', '2000-01-01T00:00:00');

CREATE TABLE theme_manager_categories (category_id INTEGER PRIMARY KEY, name TEXT, image_path TEXT, hash TEXT,
    installed INTEGER DEFAULT 0);

CREATE TABLE theme_manager_themes (theme_id INTEGER PRIMARY KEY, name TEXT, real_theme_name TEXT, url_file TEXT,
    image_path TEXT, file_path TEXT, category_id INTEGER, hash TEXT, date DATETIME, rate INTEGER,
    installed INTEGER DEFAULT 0);
