-- The database of the data folder; DbAdapter runs this on every folder it opens.
CREATE TABLE IF NOT EXISTS Logger (
    serial INTEGER PRIMARY KEY,
    latitude REAL,
    longitude REAL,
    phone TEXT);

CREATE TABLE IF NOT EXISTS DrivebyConfiguration (
    id INTEGER PRIMARY KEY,
    enabled BIT,
    start_time DATETIME NOT NULL,
    end_time DATETIME NOT NULL,
    interval INT NOT NULL,
    days INT NOT NULL);

CREATE TABLE IF NOT EXISTS BroadcastConfiguration (
    id INTEGER PRIMARY KEY,
    host_phone TEXT,
    alarm_phone TEXT,
    commission_number TEXT,
    domain TEXT,
    path TEXT,
    retry_attempts INT,
    retry_delay INT,
    commission_delay INT,
    dst_adjust INT,
    first_transmission DATETIME,
    dst_date DATETIME,
    report_time DATETIME NOT NULL,
    http_checked BIT,
    onleak_event BIT,
    on_diagnostic_failure_event BIT,
    frequency SMALLINT,
    type INT,
    day_of_broadcast TINYINT,
    transmission_length INT,
    port INT);

CREATE TABLE IF NOT EXISTS Configuration (
    guid INTEGER PRIMARY KEY,
    name TEXT,
    duration INTEGER NOT NULL,
    max_seconds_histogram INTEGER NOT NULL,
    auto_readback BIT,
    survey_mode BIT,
    threshold INT,
    driveby_id INTEGER REFERENCES DrivebyConfiguration(id),
    broadcast_id INTEGER REFERENCES BroadcastConfiguration(id));

CREATE TABLE IF NOT EXISTS EpochConfiguration (
    id INTEGER PRIMARY KEY,
    config_guid INTEGER NOT NULL REFERENCES Configuration(guid) ON DELETE CASCADE,
    start_time DATETIME,
    Threshold INT);

CREATE TABLE IF NOT EXISTS Epoch (
    id INTEGER PRIMARY KEY,
    logger_serial INTEGER NOT NULL REFERENCES Logger(serial) ON DELETE CASCADE,
    start_date_time DATETIME NOT NULL,
    latitude REAL,
    longitude REAL,
    cnv INTEGER NOT NULL,
    lcf INTEGER NOT NULL,
    battery_percent_remaining REAL,
    battery_voltage REAL,
    temperature REAL,
    coulomb_count INT,
    epoch_result_code INT,
    outlier_thresh INT,
    TH2 INT,
    TH3 INT,
    TH4 INT,
    CNT2 INT,
    CNT3 INT,
    CNT4 INT,
    duration INT,
    config_guid INTEGER REFERENCES Configuration(guid) ON DELETE SET NULL,
    sound_file TEXT,
    radio_sound_file TEXT);

CREATE TABLE IF NOT EXISTS Histogram (
    id INTEGER PRIMARY KEY,
    epoch_id INTEGER NOT NULL REFERENCES Epoch(id) ON DELETE CASCADE,
    timestamp DATETIME NOT NULL,
    bins_array BLOB);

CREATE TABLE IF NOT EXISTS DeploymentRecord (
    logger INTEGER NOT NULL REFERENCES Logger(serial) ON DELETE CASCADE,
    timestamp DATETIME NOT NULL,
    latitude REAL,
    longitude REAL,
    battery_voltage REAL,
    battery_remain REAL,
    temperature REAL,
    PRIMARY KEY (logger, timestamp));

CREATE TABLE IF NOT EXISTS BatchDetail (
    batch_id INTEGER PRIMARY KEY,
    description TEXT);

CREATE TABLE IF NOT EXISTS BatchLogger (
    batch_id INTEGER NOT NULL REFERENCES BatchDetail(batch_id) ON DELETE CASCADE,
    logger_serial INTEGER NOT NULL REFERENCES Logger(serial) ON DELETE CASCADE,
    PRIMARY KEY (batch_id, logger_serial));

CREATE TABLE IF NOT EXISTS Comment (
    logger_serial INTEGER NOT NULL REFERENCES Logger(serial) ON DELETE CASCADE,
    timestamp DATETIME NOT NULL,
    comment_text TEXT,
    PRIMARY KEY (logger_serial, timestamp));

-- The master drive-by configuration (id 1 = drive-by off) and the default configuration (guid 0).
INSERT OR IGNORE INTO DrivebyConfiguration (id, enabled, start_time, end_time, interval, days)
    VALUES (1, 0, '2000-01-01 08:00:00', '2000-01-01 12:00:00', 5, 0);
INSERT OR IGNORE INTO Configuration (guid, name, duration, max_seconds_histogram, auto_readback, survey_mode, threshold, driveby_id)
    VALUES (0, 'Default', 900, 60, 0, 0, 8, 1);

PRAGMA user_version = 1;
