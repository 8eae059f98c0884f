-- SelfUI MariaDB schema: the devices' tables (read by DatabaseHandler.SaveTablesDataAsJson) and
-- the sales and usage records (written by DatabaseHandler). Enums are stored by name.

CREATE TABLE IF NOT EXISTS devices (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_name VARCHAR(100) NOT NULL,
    group_type VARCHAR(30) NOT NULL,
    remain_paper INT NOT NULL DEFAULT 0,
    camera_type VARCHAR(30) NOT NULL,
    camera_ae_mode VARCHAR(30),
    camera_av_f_number VARCHAR(30),
    camera_iso_mode VARCHAR(30),
    camera_white_balance_mode VARCHAR(30),
    camera_exposure_comp_mode VARCHAR(30),
    camera_image_quality_mode VARCHAR(30),
    camera_picture_style_mode VARCHAR(30),
    light_type VARCHAR(30) NOT NULL,
    light_front_pin INT NOT NULL,
    light_top_pin INT NOT NULL,
    light_back_pin INT NOT NULL,
    light_init_pin INT NOT NULL,
    light_open_front_pwm INT NOT NULL,
    light_open_top_pwm INT NOT NULL,
    light_open_back_pwm INT NOT NULL,
    light_open_init_pwm INT NOT NULL,
    light_close_front_pwm INT NOT NULL,
    light_close_top_pwm INT NOT NULL,
    light_close_back_pwm INT NOT NULL,
    light_close_init_pwm INT NOT NULL,
    printer_type VARCHAR(30) NOT NULL,
    printer_margin_x INT NOT NULL DEFAULT 0,
    printer_margin_y INT NOT NULL DEFAULT 0
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS languages (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    language_code VARCHAR(10) NOT NULL,
    FOREIGN KEY (device_id) REFERENCES devices (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS menus (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    name VARCHAR(100) NOT NULL,
    type VARCHAR(30) NOT NULL,
    discount TINYINT(1) NOT NULL DEFAULT 0,
    is_navigation TINYINT(1) NOT NULL DEFAULT 0,
    is_foward TINYINT(1) NOT NULL DEFAULT 0,
    FOREIGN KEY (device_id) REFERENCES devices (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS papers (
    id INT AUTO_INCREMENT PRIMARY KEY,
    menu_id INT NOT NULL,
    count INT NOT NULL,
    price DOUBLE NOT NULL,
    default_price DOUBLE NOT NULL,
    FOREIGN KEY (menu_id) REFERENCES menus (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS payments (
    id INT AUTO_INCREMENT PRIMARY KEY,
    menu_id INT NOT NULL,
    type VARCHAR(30) NOT NULL,
    FOREIGN KEY (menu_id) REFERENCES menus (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS countries (
    id INT AUTO_INCREMENT PRIMARY KEY,
    menu_id INT NOT NULL,
    country VARCHAR(100) NOT NULL,
    country_code VARCHAR(10) NOT NULL,
    decupe_code VARCHAR(10) NOT NULL,
    FOREIGN KEY (menu_id) REFERENCES menus (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS documents (
    id INT AUTO_INCREMENT PRIMARY KEY,
    menu_id INT NOT NULL,
    document VARCHAR(100) NOT NULL,
    FOREIGN KEY (menu_id) REFERENCES menus (id) ON DELETE CASCADE
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS barcodes (
    id INT AUTO_INCREMENT PRIMARY KEY,
    barcode VARCHAR(100) NOT NULL,
    is_active INT NOT NULL DEFAULT 1
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS cash_payments (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    menu_name VARCHAR(100) NOT NULL,
    menu_type VARCHAR(30) NOT NULL,
    amount INT NOT NULL,
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS card_payments (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    menu_name VARCHAR(100) NOT NULL,
    menu_type VARCHAR(30) NOT NULL,
    amount INT NOT NULL,
    card VARCHAR(100),
    terminal_id VARCHAR(100),
    batch_no VARCHAR(100),
    authorization_code VARCHAR(100),
    payment_date VARCHAR(30),
    payment_time VARCHAR(30),
    referance_no VARCHAR(100),
    merchant_id VARCHAR(100),
    acquirer_id VARCHAR(100),
    payment_type VARCHAR(100),
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS menu_usages (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    menu_name VARCHAR(100) NOT NULL,
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS country_usages (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_id INT NOT NULL,
    country_code VARCHAR(10) NOT NULL,
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS call_center_logs (
    id INT AUTO_INCREMENT PRIMARY KEY,
    device_name VARCHAR(100) NOT NULL,
    content TEXT NOT NULL,
    created_at DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET = utf8mb4;
