-- Rental database read and written by ModularEngineModule.
CREATE TABLE IF NOT EXISTS rental_commands (
    id INT AUTO_INCREMENT PRIMARY KEY,
    command_type VARCHAR(32) NOT NULL,
    region VARCHAR(255),
    parcel_id VARCHAR(36),
    target_avatar_uuid VARCHAR(36),
    status VARCHAR(16) NOT NULL DEFAULT 'PENDING'
);

CREATE TABLE IF NOT EXISTS rental_name_cache (
    region VARCHAR(255) NOT NULL,
    parcel_id VARCHAR(36) NOT NULL,
    original_name VARCHAR(255)
);
